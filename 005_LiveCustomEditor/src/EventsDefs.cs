/*
 * Declares shared event delegate signatures and editor enums; the VideoSources and EStartFrom
 * members carry LocDisplayName attributes so a property grid can show localized names, keyed by
 * resource name and owning type.
 */
using System;
using ExtendedInterface.Localization;
using LiveSettingsControl;

namespace LiveCustomEditor
{
    public delegate void NewRectangleHandler(object sender, NewRectangleEventArgs e);
    public delegate void RegionChangedHandler(object sender, EventArgs e);
    public enum DestinationUpdateMode { Reset, KeepOffsets, KeepPosition }
    public enum VideoSources
    {
        /// <summary>
        /// Input and Output are pinned to 0 and 1, so stored integer values keep their meaning even
        /// if members are reordered.
        /// </summary>
        [LocDisplayName("VideoSourcesInputDisplayName", typeof(VideoSources))]
        Input = 0, //CameraA_Input/CameraB_Input/CG_Input
        [LocDisplayName("VideoSourcesOutputDisplayName", typeof(VideoSources))]
        Output = 1
    };
    public enum EStartFrom
    { 
        [LocDisplayName("StartFromWholeRegionDisplayName", typeof(EStartFrom))]
        WholeRegion, 
        [LocDisplayName("StartFromCurrentPositionDisplayName", typeof(EStartFrom))]
        CurrentPosition 
    };
}
