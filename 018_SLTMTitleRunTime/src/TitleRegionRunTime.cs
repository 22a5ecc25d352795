/*
 * Wraps one region of a title object for run-time control. Playback calls such as Start, Stop,
 * Abort and task loading go straight to the IRunTime object from the base class; newStop first
 * tries the region's COM object as ISLTMTitleChiefElement. Two events report property value and
 * property info changes. Subscribers are added and removed with a lock-free compare-and-swap loop,
 * and each one is called asynchronously. Before the info event is raised, the affected property
 * spec is rebuilt from fresh design info.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;

using PritaRo;
using PritaRo.TitleProperties;
using LogotypeLib;

namespace SLTMTitleRunTime
{
    /// <summary>
    /// A title region object (no interface to COM)
    /// </summary>
    [ComVisible(false)]
    [Guid("98b393bd-9a56-460a-ba4e-d0fbf1ee7f7b")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TitleRegionRunTime : TitleRegionBase
    {
        //! Call TitleObject.Finish before
        //! \throws ObjectDisposedException, MemberAccessException
        //! ObjectDisposedException, when TitleObject (_parent) was destroyed
        //! ObjectDisposedException, when title file closed
        //! MemberAccessException, when TitleObject.Finish doesn't call before
        //! MemberAccessException TitleObject.InstrumentsTable.FindByName(_instrumentName), if instrument was deleted by script
        /// <summary>
        /// This class is a wrapper on SLTaskWND.STitlingElement (COM object).
        /// PritaRo.TitleProperties.TitlePropertyIRunTime and PritaRo.TitleProperties.TitlePropertySpec use
        /// an object of this class for Wizard.        
        /// </summary>
        /// <param name="parent">a TitleObject</param>
        /// <param name="reader">a XML reader</param>
        public TitleRegionRunTime(TitleObject parent, XmlTextReader reader) : base(false, parent, reader)
        {
        }

        /// <summary>
        /// Holds nothing of its own to release; the disposed check is empty and cleanup is left to
        /// the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This and the run-time members below call IRunTime from the base directly, with no checks
        /// of their own.
        /// </summary>
        public SLTMRunTimeStatus Status
        {
            get
            {
                return IRunTime.Status;
            }
        }

        public void Start([In]int atShot, [In]int tDuration)
        {
            IRunTime.Start(atShot, tDuration);
        }

        public void Stop([In]int atShot, [In]int tDuration)
        {
            IRunTime.Stop(atShot, tDuration);
        }

        /// <summary>
        /// Returns the chief element's own stop result when the COM object supports
        /// ISLTMTitleChiefElement. Otherwise it stops through IRunTime and returns atShot
        /// unchanged; for example, newStop(100, 25) gives 100.
        /// </summary>
        public int newStop([In]int atShot, [In]int tDuration)
        {
            ISLTMTitleChiefElement iSLTMTitleChiefElement = this.TitleComObject as ISLTMTitleChiefElement;
            if (iSLTMTitleChiefElement != null)
                return iSLTMTitleChiefElement.Stop(atShot, tDuration);
            IRunTime.Stop(atShot, tDuration);

            return atShot;
        }

        public void Abort([In]int tDuration)
        {
            IRunTime.Abort(tDuration);
        }

        public string FileMask
        {
            get
            {
                return IRunTime.GetFileMask();
            }
        }

        public void LoadTask(string file)
        {
            IRunTime.LoadTask(file);
        }

        public string TaskName
        {
            get
            {
                return IRunTime.TaskName;
            }
        }

        public int Loopped
        {
            get
            {
                return IRunTime.Loopped;
            }
            set
            {
                IRunTime.Loopped = value;
            }
        }

        public void GetPlayInfo(out int currTime, out int restTime, out int allDuration, out int loopped)
        {
            IRunTime.GetPlayInfo(out currTime, out restTime, out allDuration, out loopped);
        }

        #region PropertyChanged related events
        public delegate void PropertyChangedHandle(PropertyChangedEventArgs e);

        /// <summary>
        /// Carries the region and property index, both read-only after construction, so a
        /// subscriber running on another thread sees fixed values.
        /// </summary>
        public class PropertyChangedEventArgs : EventArgs
        {
            TitleRegionBase _region;
            int _propertyIndex;
            public TitleRegionBase region { get { return _region; } }
            public int propertyIndex { get { return _propertyIndex; } }

            public PropertyChangedEventArgs(TitleRegionBase region, int propertyIndex)
            {
                _region = region;
                _propertyIndex = propertyIndex;
            }
        }

        /// <summary>
        /// Backing delegates for the two events below: d holds PropertyChangedEvent subscribers and
        /// f holds PropertyInfoChangedEvent ones. Both are null while nobody subscribes.
        /// </summary>
        PropertyChangedHandle d;
        PropertyInfoChangedHandle f;

        // Defines the PropertyChanged events.
        public event PropertyChangedHandle PropertyChangedEvent
        {
            // Delegates are immutable, so adding builds a new combined delegate, and
            // CompareExchange installs it only if d still holds the value read. If another thread
            // changed d in the meantime, the returned value becomes the new comparand and the loop
            // retries.
            add
            {
                PropertyChangedHandle comparand, startValue;
                startValue = d;
                do
                {
                    comparand = startValue;
                    startValue = System.Threading.Interlocked.CompareExchange(ref d, comparand + value, comparand);
                } while (startValue != comparand);
            }
            // Same retry loop with removal. Removing a handler that is not subscribed leaves the
            // list as it was, and removing the last one sets d back to null.
            remove
            {
                PropertyChangedHandle comparand, startValue;
                startValue = d;
                do
                {
                    comparand = startValue;
                    startValue = System.Threading.Interlocked.CompareExchange(ref d, comparand - value, comparand);
                } while (startValue != comparand);
            }
        }

        public delegate void PropertyInfoChangedHandle(PropertyChangedEventArgs e);
        // Defines the PropertyInfoChanged events.
        public event PropertyInfoChangedHandle PropertyInfoChangedEvent
        {
            // Same compare-and-swap pattern as PropertyChangedEvent, applied to f.
            add
            {
                PropertyInfoChangedHandle comparand, startValue;
                startValue = f;
                do
                {
                    comparand = startValue;
                    startValue = System.Threading.Interlocked.CompareExchange(ref f, comparand + value, comparand);
                } while (startValue != comparand);
            }
            remove
            {
                PropertyInfoChangedHandle comparand, startValue;
                startValue = f;
                do
                {
                    comparand = startValue;
                    startValue = System.Threading.Interlocked.CompareExchange(ref f, comparand - value, comparand);
                } while (startValue != comparand);
            }
        }

        /// <summary>
        /// Copies d to a local first, so a concurrent unsubscribe cannot make it null between the
        /// check and the loop. BeginInvoke needs a single-target delegate, hence the walk over the
        /// invocation list. Each handler runs on a thread-pool thread with its own args object, and
        /// this method returns without waiting.
        /// </summary>
        public override void OnPropertyValueChanged(int index)
        {
            PropertyChangedHandle a = d;
            if (a != null)
                foreach (PropertyChangedHandle h in a.GetInvocationList())
                    h.BeginInvoke(new PropertyChangedEventArgs(this, index), null, null);
        }

        /// <summary>
        /// An index past the end of the property bag skips the rebuild but still raises the event.
        /// The rebuild creates a new spec from the current design info and clears the old spec's
        /// sub-properties. It then puts the new spec in the same slot and loads sub-properties into
        /// it from the old spec's SubPropertyBag.
        /// </summary>
        public override void OnPropertyInfoChanged(int index)
        {
            if (index < PropertyBag.Properties.Count)
            {
                // при добавлении кастомных свойств в ripple таблице появились новые свойства
                // поэтому свойство нельзя просто перезаполнить, а нужно создать заново
                SLTMPropertyInfo propInfo = Design.GetPropertyInfo(index);
                TitlePropertySpec tempProp = (TitlePropertySpec)TitlePropertySpec.Create(this, propInfo, false);
                TitlePropertySpec copyProp = (TitlePropertySpec)PropertyBag.Properties[index];
                copyProp.ClearSubProperties();
                PropertyBag.Properties[index] = tempProp;
                tempProp.LoadSubProperties(copyProp.SubPropertyBag);
            }

            // Uses the same snapshot-and-async dispatch as OnPropertyValueChanged, raised after
            // the rebuild so handlers find the new spec in the bag.
            PropertyInfoChangedHandle a = f;
            if (a != null)
                foreach (PropertyInfoChangedHandle h in a.GetInvocationList())
                    h.BeginInvoke(new PropertyChangedEventArgs(this, index), null, null);
        }
        #endregion
    }
}
