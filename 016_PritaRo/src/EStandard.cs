/*
 * Enumerates video standards, each paired with a frame size, plus an Unknown fallback.
 */
using Logotype;
using SLEI;


namespace PritaRo
{
    public enum EStandard { PAL720x576, NTSC720x480, 
                            PALHALF352x576, NTSCHALF352x480,
                            /// <summary>
                            /// Unknown comes last, so its default underlying integer value is 4.
                            /// </summary>
                            Unknown }
}
