/*
 * Provides a small bus of named values: iBus holds a PinCollection of named pins, and each pin
 * holds an object value and a list of signals, which are delegates. Pins are matched by name
 * without regard to case. Reading a pin through the string indexer creates it with an empty-string
 * value if it is absent. Setting a pin's Value stores the value first and then calls each signal
 * bound to that pin, in the order the signals were added, passing the pin's name. Handlers can
 * therefore read the new value back from the bus, but only signals attached before the set are
 * called.
 */
namespace AutoUpdater.IC.iBus0200
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.ComponentModel;
    #endregion


    /// <summary>
    /// IC.iBus
    /// </summary>
    public class iBus :
        System.ComponentModel.Component
    {
        private Hashtable bus;
        /// <summary>
        /// Created by InitializeComponent in every constructor. It is public, so callers can also
        /// replace it.
        /// </summary>
        public PinCollection pinCollection;

        #region Construction / Destruction

        public iBus()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            bus = new Hashtable();
        }
        public iBus(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            //
            // This call is required by the Windows.Forms Designer.
            //
            InitializeComponent();

            bus = new Hashtable();
        }
        public iBus(Hashtable inBus)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            bus = inBus;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks the pin up without creating it, unlike the string indexer, so callers can test for
        /// a pin before reading it.
        /// </summary>
        public bool HasPin(string pin)
        {
            return pinCollection.HasPin(pin);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get and set both go through PinCollection's string indexer, so an unknown name creates a
        /// pin rather than failing. Setting a value also fires that pin's signals.
        /// </summary>
        public object this[string pin]
        {
            get
            {
                try
                {
                    return pinCollection[pin].Value;
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup or from Value is rethrown with the pin name in
                    // the message, and the original is kept as the inner exception.
                    throw new Exception(String.Format("Pin: {0} not found", pin), ex);
                }
            }
            set
            {
                pinCollection[pin].Value = value;
            }
        }
        public PinCollection Pins
        {
            get
            {
                // Creates an empty collection only when the field is null, which the constructors
                // avoid by creating one in InitializeComponent.
                if (pinCollection == null)
                    pinCollection = new PinCollection();
                return pinCollection;
            }
        }
        #endregion


        #region Component
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private System.ComponentModel.Container components = null;
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            pinCollection = new AutoUpdater.IC.iBus0200.PinCollection(components);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// PinCollection with SignalCollection
    /// </summary>
    public class PinCollection : System.ComponentModel.Component
    {
        #region Attributes
        private ArrayList list;
        #endregion
        #region Construction / Destruction
        public PinCollection()
        {
            this.list = new ArrayList();
        }
        public PinCollection(IContainer container)
        {
            container.Add(this);
            this.list = new ArrayList();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Lookup is case-insensitive. A missing name is added with an empty-string value and then
        /// returned, so reads never yield null. For example, this["Details"] on an empty collection
        /// adds Pin("Details", "") and Count becomes 1.
        /// </summary>
        public PinCollection.Pin this[string pin]
        {
            get
            {
                // Find it
                int i = InternalIndexOf(pin);
                if (i >= 0)
                {
                    return (PinCollection.Pin)this.list[i];
                }
                else
                {
                    // if Pin does not exist, create it!
                    PinCollection.Pin newPin = new Pin(pin, String.Empty);
                    this.list.Add(newPin);
                    return newPin;
                }
            }
        }
        /// <summary>
        /// A negative index returns null. An index at or past Count throws from ArrayList.
        /// </summary>
        public PinCollection.Pin this[int pin]
        {
            get
            {
                if (pin >= 0)
                    return (PinCollection.Pin)this.list[pin];
                else
                    return null;
            }
        }
        #endregion
        #region Methods
        internal bool HasPin(string pin)
        {
            return this.InternalIndexOf(pin) >= 0;
        }
        /// <summary>
        /// A linear, case-insensitive scan that returns the index of the first match, or -1. A null
        /// or empty name always yields -1, so it never matches even a pin stored with an empty
        /// name.
        /// </summary>
        internal int InternalIndexOf(string pin)
        {
            if ((pin != null) && (pin.Length > 0))
            {
                int count = this.list.Count;
                for (int i = 0; i < count; i++)
                {
                    Pin pinCurr = (Pin)this.list[i];
                    if (String.Compare(pinCurr.Name, pin, true) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public PinCollection.Pin Add(string Name)
        {
            return Add(Name, String.Empty);
        }

        /// <summary>
        /// Adding a name that already exists, in any case, returns that pin untouched and ignores
        /// Value. For example, Add("A", 1) followed by Add("a", 2) leaves one pin whose value is 1.
        /// The returned pin allows chaining, as in Pins.Add(...).Signals.Add(...).
        /// </summary>
        public PinCollection.Pin Add(string Name, object Value)
        {
            PinCollection.Pin pin;
            int i = InternalIndexOf(Name);
            if (i >= 0)
            {
                pin = (PinCollection.Pin)this.list[i];
            }
            else
            {
                pin = new Pin(Name, Value);
                this.list.Add(pin);
            }
            return pin;
        }
        #endregion

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Pin
        /// </summary>
        public class Pin
        {
            #region Attributes

            /// <summary>
            /// Trace output is governed by the "System" switch: the verbose level logs each value
            /// change, and the error level logs handler failures.
            /// </summary>
            protected TraceSwitch traceSwitch;
            private Pin.SignalCollection signalCollection;
            private string pinName;
            private object pinValue;

            #endregion

            #region Constructors
            public Pin()
            {
                // This constructor leaves Name and Value null.
                this.traceSwitch = new TraceSwitch("System", "IC.Sys0200");
                signalCollection = new Pin.SignalCollection();
            }

            public Pin(string Name, object Value)
            {
                this.traceSwitch = new TraceSwitch("System", "IC.Sys0200");
                signalCollection = new Pin.SignalCollection();
                this.pinName = Name;
                this.pinValue = Value;
            }
            #endregion
            #region Properties
            public string Name
            {
                get { return pinName; }
                set { pinName = value; }
            }
            public object Value
            {
                get
                {
                    return pinValue;
                }
                // The value is stored before any signal runs, so handlers that read the pin see
                // the new value. The signal count is taken before the loop, so signals added by a
                // handler during this call are not run. Signals fire on every set, even when the
                // value is unchanged.
                set
                {
                    string name = String.Empty;
                    int count = this.signalCollection.Count;
                    pinValue = value;
                    Trace.WriteLineIf(this.traceSwitch.TraceVerbose, String.Format("Pin[{0}]={1}:Signals:{2}", pinName, pinValue, count), "iBus");
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            name = this.signalCollection[i].Name;
                            // Invoke the signal bound to the pin.
                            this.signalCollection[i].Value(pinName);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLineIf(traceSwitch.TraceError, String.Format("Pin[{0}]={1}:>{2}:{3}", pinName, pinValue, name, ex), "iBus");
                            // A failing handler is traced along with its signal name, and then its
                            // exception is rethrown, so later signals in the list are not called
                            // for this set.
                            throw ex;
                        }
                    }
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Needs a non-null value. Pins made through Add(name) or the string indexer start as
            /// an empty string, which prints as empty.
            /// </summary>
            public override string ToString()
            {
                return pinValue.ToString();
            }
            public int ToInt32()
            {
                // An empty string gives 0 instead of throwing. Other values go through Convert:
                // "42" gives 42, while "abc" throws FormatException. A null value throws on
                // ToString.
                return pinValue.ToString().Length == 0 ? 0 : Convert.ToInt32(pinValue);
            }
            public long ToLong()
            {
                return pinValue.ToString().Length == 0 ? 0 : Convert.ToInt64(pinValue);
            }
            public bool ToBool()
            {
                // An empty string reads as false. Otherwise Convert.ToBoolean accepts "True" or
                // "False" in any case, or a number, where any non-zero value is true.
                return pinValue.ToString().Length == 0 ? false : Convert.ToBoolean(pinValue);
            }
            #endregion

            public SignalCollection Signals
            {
                get
                {
                    // Creates the signal list only if it is null, which the constructors already
                    // prevent.
                    if (signalCollection == null)
                        signalCollection = new Pin.SignalCollection();
                    return signalCollection;
                }
            }
            /// <summary>
            /// SignalCollection
            /// </summary>
            public class SignalCollection : InternalDataCollectionBase
            {
                #region Attributes
                private ArrayList list;
                #endregion

                #region Constructors
                public SignalCollection()
                {
                    this.list = new ArrayList();
                }
                #endregion
                #region Properties
                public SignalCollection.Signal this[int i]
                {
                    get
                    {
                        if (i >= 0)
                            return (Pin.SignalCollection.Signal)this.list[i];
                        else
                            return null;
                    }
                }
                #endregion

                #region Methods
                /// <summary>
                /// Appends without checking names, so the same name can be added twice, and both
                /// delegates then run on each set.
                /// </summary>
                public void Add(string Name, SignalCollection.Signal.FireSignal Value)
                {
                    SignalCollection.Signal signal = new SignalCollection.Signal(Name, Value);
                    this.list.Add(signal);
                }
                /// <summary>
                /// Removes the entries whose name matches p without regard to case.
                /// </summary>
                public void Remove(string p)
                {
                    SignalCollection.Signal signal = null;
                    for (int i = 0; i < list.Count; i++)
                    {
                        signal = (SignalCollection.Signal)this.list[i];
                        if (String.Compare(signal.Name, p, true) == 0)
                        {
                            this.list.RemoveAt(i);
                        }
                    }
                }
                #endregion
                /// <summary>
                /// Overrides the Count of InternalDataCollectionBase so that it reports the number
                /// of signals in the list.
                /// </summary>
                public override int Count
                {
                    get { return list.Count; }
                }
                /// <summary>
                /// Signal
                /// </summary>
                public class Signal
                {
                    /// <summary>
                    /// Handlers receive the name of the pin that was set, not its value, and read
                    /// the value from the pin themselves, as FormMain.HostAction does.
                    /// </summary>
                    public delegate void FireSignal(string pin);

                    #region Attributes
                    private FireSignal signal;
                    private string sigName;
                    #endregion

                    #region Constructors
                    public Signal()
                    {
                    }
                    public Signal(string Name, FireSignal Value)
                    {
                        this.sigName = Name;
                        this.signal = Value;
                    }
                    #endregion

                    #region Properties
                    public FireSignal Value
                    {
                        get { return signal; }
                        set { signal = value; }
                    }
                    public string Name
                    {
                        get { return sigName; }
                        set { sigName = value; }
                    }
                    #endregion

                } // PinSignal

            } // PinSignalCollection

        } // Pin

    } // PinCollection
}
