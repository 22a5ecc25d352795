/*
 * Gives a title object a JScript program run by a VSA engine, routes the object's events to the
 * script's functions, and saves and loads the script as an XML element. DeserializeScript only
 * restores the code, its certificates and the saved property values; nothing runs until
 * SetupScripting or CompileScript builds a new engine. That engine registers TitleObject and every
 * region name as globals, compiles, runs the global code, and then writes the saved property
 * values back over the fresh globals. The event handlers go through CallScript, which shares
 * _scriptLock with CompileScript and SetScriptProperty, so the engine is not closed or replaced
 * while a call is running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using DrasaNor;
using LogotypeLib;
using Microsoft.JScript.Vsa;
using PritaRo.Scripting;

namespace PritaRo
{
    /// <summary>
    /// The script of a title object: JScript run by the VSA engine, which sees the object as TitleObject and each
    /// element under its name (a TitleElementWrapper). The object's events go to the script's global functions
    /// OnStart(tStart, tDuration), OnStop(tStop, tDuration), OnAbort(tDuration), OnGetStatus(), OnGetLoopped(),
    /// OnGetTaskInfo(fileName) ({duration, loop, firstStop}), OnGetPlayInfo() ({currTime, restTime, allDuration,
    /// loopped}), OnNeedBackGroundNotify(), OnBackGroundNotify(info) and GetTaskFilter(): a script that has the
    /// function handles the call (processed), and the built-in logic is skipped; OnStart, OnStop and OnAbort may
    /// return false to let the elements play on as well.
    /// </summary>
    public abstract partial class TitleObjectBase : IJSVsaScriptingHost
    {
        public const string strScriptXMLNode = "Script";
        const string strSourceXMLNode = "Source";
        const string strPropertyXMLNode = "Property";
        /// <summary>
        /// The global name under which the script sees this object; GetGlobalInstance compares
        /// requested names against it.
        /// </summary>
        const string strScriptObjectName = "TitleObject";

        private ScriptCode _scriptCode;
        private ScriptCodeInfo _scriptCodeInfo;
        private ScriptPropertyBag _scriptPropertyBag;
        private bool _scriptEnabled = true;
        private string _scriptTask = "";
        private VsaEngine _engine;
        private readonly List<IJSVsaError> _scriptErrors = new List<IJSVsaError>();
        /// <summary>
        /// Property values kept as invariant-culture strings by name; they outlive recompiles and
        /// are written back over the script's globals after each successful run of the global code.
        /// </summary>
        private readonly Dictionary<string, string> _savedScriptProperties = new Dictionary<string, string>();
        /// <summary>
        /// Guards _engine: compiling, calling a function and setting a global never overlap.
        /// </summary>
        private readonly object _scriptLock = new object();

        /// <summary>Whether the object has a script and it is on.</summary>
        public virtual bool ScriptPresent
        {
            // Setting false only makes CallScript refuse calls; the engine stays compiled, and
            // setting true again resumes the script without a recompile.
            get { return _scriptCode != null && _scriptEnabled; }
            set { _scriptEnabled = value; }
        }

        /// <summary>The task file that the script plays.</summary>
        public virtual string ScriptTask
        {
            get { return _scriptTask; }
            // A null task becomes "", so the task attribute written by SerializeScript is always a
            // string, even after DeserializeScript passes a missing attribute.
            set { _scriptTask = value ?? ""; }
        }

        public bool IsEncryptedScript
        {
            get { return _scriptCode != null && _scriptCode.IsEncrypted; }
        }

        public ScriptCode ScriptCode
        {
            get { return _scriptCode; }
        }

        public ScriptCodeInfo ScriptCodeInfo
        {
            get { return _scriptCodeInfo; }
            set { _scriptCodeInfo = value; }
        }

        public ScriptPropertyBag ScriptPropertyBag
        {
            get
            {
                // Created on first use; CompileScript refills it after every successful compile.
                if (_scriptPropertyBag == null)
                    _scriptPropertyBag = new ScriptPropertyBag(this);
                return _scriptPropertyBag;
            }
        }

        public int ScriptCompileErrorCount
        {
            get { return _scriptErrors.Count; }
        }

        public IJSVsaError[] CompileErrors
        {
            // A copy, so callers cannot change the list that OnCompilerError and CompileScript
            // append to.
            get { return _scriptErrors.ToArray(); }
        }

        /// <summary>The file filter of the script's task (the script's GetTaskFilter, else all files).</summary>
        public string GetScriptTaskFilter()
        {
            object filter;
            // Falls back to all files when the script is off, has no GetTaskFilter, or returns a
            // non-string; for example, returning the number 3 also gives "*.*|*.*".
            return CallScript("GetTaskFilter", out filter) && filter is string ? (string)filter : "*.*|*.*";
        }

        /// <summary>Gives the object a new script (from the script wizard), with script information of its own.</summary>
        public virtual void CreateScript(ScriptCode code)
        {
            // The new script information records this assembly's version and the object's name at
            // the time of creation.
            SLTitleScriptCert scriptCert = new SLTitleScriptCert(typeof(TitleObjectBase).Assembly.GetName().Version.ToString());
            scriptCert.ScriptName = Name;
            ScriptCodeInfo = new ScriptCodeInfo(new RenroNorCert(), scriptCert);
            _scriptEnabled = true;
            // Values saved for an earlier script are dropped, so the new script starts from the
            // initial values of its own globals.
            _savedScriptProperties.Clear();
            SetupScripting(code);
        }

        /// <summary>Takes the script code and compiles it; in the editor the script's IDE opens.</summary>
        public void SetupScripting(ScriptCode code)
        {
            _scriptCode = code;
            // A null code closes the engine and clears the errors, leaving the object without a
            // script.
            if (code == null)
            {
                CloseScripting();
                return;
            }
            CompileScript();
            if (ParentBase.IsDesignMode)
                CreateScriptIde(this);
        }

        /// <summary>Opens the IDE of a script; only the editor has one.</summary>
        public virtual void CreateScriptIde(IJSVsaScriptingHost scriptHost)
        {
        }

        public bool Compile(string source)
        {
            // Encrypted or read-only code keeps its stored source and the given text is ignored;
            // the old source is recompiled, and the result reflects it.
            if (_scriptCode == null || _scriptCode.IsEncrypted || _scriptCode.ReadOnly)
                return CompileScript();
            _scriptCode.Source = source;
            return CompileScript();
        }

        /// <summary>Compiles the script and runs its global code; the errors are in CompileErrors.</summary>
        public bool CompileScript()
        {
            lock (_scriptLock)
            {
                // Clears the previous errors first, so CompileErrors holds only the errors of this
                // compile.
                CloseScripting();
                if (_scriptCode == null)
                    return false;
                _engine = new VsaEngine();
                _engine.Site = this;
                _engine.InitNew();
                IJSVsaCodeItem code = (IJSVsaCodeItem)_engine.Items.CreateItem(Name + ".js", JSVsaItemType.Code, JSVsaItemFlag.None);
                code.SourceText = PlainSource();
                // AppGlobal items get their values from IJSVsaSite.GetGlobalInstance when the
                // engine needs them.
                _engine.Items.CreateItem(strScriptObjectName, JSVsaItemType.AppGlobal, JSVsaItemFlag.None);
                foreach (TitleRegionBase region in Items)
                {
                    // A name that is already an item, such as a second region with the same name,
                    // is not added again; that name then resolves through FindRegionByName.
                    if (_engine.Items[region.Name] == null)
                        _engine.Items.CreateItem(region.Name, JSVsaItemType.AppGlobal, JSVsaItemFlag.None);
                }
                // Errors reach _scriptErrors through OnCompilerError; on failure the engine stays
                // open but no global code has run.
                if (!_engine.Compile())
                    return false;
                try
                {
                    _engine.Run();
                }
                catch (JSVsaException ex)
                {
                    // An exception that carries no error object is recorded as a ScriptError, so
                    // ScriptCompileErrorCount is above zero after a failed run.
                    _scriptErrors.Add(ex.Error ?? new ScriptError(code, ex.Message));
                    return false;
                }
                IDictionary<string, object> values = _engine.GetGlobalValues();
                // The keys are copied first because the loop assigns into the same dictionary.
                foreach (string name in new List<string>(values.Keys))
                {
                    string saved;
                    if (_savedScriptProperties.TryGetValue(name, out saved))
                    {
                        // Each saved string is converted to the type of the value the global code
                        // just assigned; for example, a saved "5" for a global initialised to 0.5
                        // becomes the double 5.0.
                        values[name] = Convert.ChangeType(saved, values[name].GetType(), CultureInfo.InvariantCulture);
                        _engine.SetGlobalValue(name, values[name]);
                    }
                }
                ScriptPropertyBag.Fill(values);
                return true;
            }
        }

        /// <summary>
        /// Requires _scriptCode to be set. Encrypted source is decrypted with the public key of the
        /// object's certificate; any failure gives an empty source, which compiles to an empty
        /// script instead of throwing.
        /// </summary>
        private string PlainSource()
        {
            if (!_scriptCode.IsEncrypted)
                return _scriptCode.Source;
            try
            {
                return Cryptography.DecryptString(_scriptCode.Source, ScriptCodeInfo.Cert.PubKey);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Leaves _scriptCode and the saved property values untouched; only the engine and the
        /// error list are reset.
        /// </summary>
        private void CloseScripting()
        {
            _scriptErrors.Clear();
            if (_engine != null)
                _engine.Close();
            _engine = null;
        }

        internal void SetScriptProperty(string name, object value)
        {
            // Stored before taking the lock and in invariant form, so the value also reaches an
            // engine compiled later; for example, 0.5 is kept as "0.5" whatever the current
            // culture is.
            _savedScriptProperties[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            lock (_scriptLock)
            {
                if (_engine != null)
                    _engine.SetGlobalValue(name, value);
            }
        }

        #region IJSVsaSite Members

        /// <summary>
        /// Returning true lets the engine go on compiling, so every error in the source is
        /// collected, not only the first.
        /// </summary>
        bool IJSVsaSite.OnCompilerError(IJSVsaError error)
        {
            _scriptErrors.Add(error);
            return true;
        }

        /// <summary>
        /// Unknown names give null, and the script then sees no value for that global.
        /// </summary>
        object IJSVsaSite.GetGlobalInstance(string name)
        {
            if (name == strScriptObjectName)
                return this;
            TitleRegionBase region = FindRegionByName(name);
            return region != null ? region.ScriptWrapper : null;
        }

        #endregion

        /// <summary>Calls the script's function if it has one; an error it throws is logged (and shown when debugging scripts).</summary>
        private bool CallScript(string function, out object result, params object[] args)
        {
            // Result is null whenever the function is not called, so Field falls back to its
            // defaults.
            result = null;
            lock (_scriptLock)
            {
                // No call when the script is off, nothing has been compiled, or the script lacks
                // the function.
                if (!ScriptPresent || _engine == null || !_engine.HasFunction(function))
                    return false;
                try
                {
                    result = _engine.Invoke(function, args);
                    return true;
                }
                catch (JSVsaException ex)
                {
                    string message = string.Format("{0}.{1}(Line:{2}): {3}", Name, function,
                        ex.Error != null ? ex.Error.Line : 0, ex.Message);
                    TitleLog.PutEntry(EntryType.Error, message);
                    if (ParentBase.DebugScript)
                        Error.Show(message, Name);
                    return false;
                }
            }
        }

        /// <summary>
        /// Called and returned false gives false; called and returned true, undefined or any other
        /// value gives true; not called gives false.
        /// </summary>
        private static bool Handled(bool called, object result)
        {
            return called && !(result is bool && !(bool)result);
        }

        /// <summary>
        /// A result that is not a field dictionary, or a missing or null field, gives the default;
        /// for example, {duration: 10} read for "loop" gives false. A value that cannot be
        /// converted to T throws to the caller.
        /// </summary>
        private static T Field<T>(object result, string name, T otherwise)
        {
            IDictionary<string, object> fields = result as IDictionary<string, object>;
            object value;
            if (fields == null || !fields.TryGetValue(name, out value) || value == null)
                return otherwise;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected virtual void OnStart(double tStart, double tDuration, out bool processed)
        {
            object result;
            // Processed unless the script lacks OnStart or returns false, so returning false lets
            // the elements start as well.
            processed = Handled(CallScript("OnStart", out result, tStart, tDuration), result);
        }

        protected virtual void OnStop(double tStop, double tDuration, out bool processed)
        {
            object result;
            processed = Handled(CallScript("OnStop", out result, tStop, tDuration), result);
        }

        protected virtual void OnAbort(double tDuration, out bool processed)
        {
            object result;
            processed = Handled(CallScript("OnAbort", out result, tDuration), result);
        }

        protected virtual SLTMRunTimeStatus OnGetStatus(out bool processed)
        {
            object result;
            // Only a non-null result counts as processed; a returned number is cast to the status
            // enumeration, and otherwise the status is eNone.
            processed = CallScript("OnGetStatus", out result) && result != null;
            return processed ? (SLTMRunTimeStatus)Convert.ToInt32(result, CultureInfo.InvariantCulture) : SLTMRunTimeStatus.eNone;
        }

        protected virtual bool OnGetLoopped(out bool processed)
        {
            object result;
            // Processed as soon as the function runs; a null result converts to false.
            processed = CallScript("OnGetLoopped", out result);
            return processed && Convert.ToBoolean(result, CultureInfo.InvariantCulture);
        }

        protected virtual double OnGetTaskInfo(string fileName, out bool loop, out double firstStop, out bool processed)
        {
            object result;
            // Processed whenever the function ran, even if its result lacks fields; for example,
            // returning {duration: 10} gives loop false, firstStop 0 and a duration of 10.
            processed = CallScript("OnGetTaskInfo", out result, fileName);
            loop = Field(result, "loop", false);
            firstStop = Field(result, "firstStop", 0d);
            return Field(result, "duration", 0d);
        }

        protected virtual void OnGetPlayInfo(out double currTime, out double restTime, out double allDuration, out bool loopped, out bool processed)
        {
            object result;
            // Every missing field becomes zero or false, and processed depends only on the call
            // succeeding.
            processed = CallScript("OnGetPlayInfo", out result);
            currTime = Field(result, "currTime", 0d);
            restTime = Field(result, "restTime", 0d);
            allDuration = Field(result, "allDuration", 0d);
            loopped = Field(result, "loopped", false);
        }

        protected virtual bool OnNeedBackGroundNotify()
        {
            object result;
            // False when the script has no such function or it throws, so background notifications
            // are not requested.
            return CallScript("OnNeedBackGroundNotify", out result) && Convert.ToBoolean(result, CultureInfo.InvariantCulture);
        }

        protected virtual void OnBackGroundNotify(string info)
        {
            object result;
            // The result is ignored; only the script's side effects matter.
            CallScript("OnBackGroundNotify", out result, info);
        }

        /// <summary>Writes the script into the object's element: its code (embedded source or file), information and properties.</summary>
        protected void SerializeScript(XmlWriter xmlWr, RenroNorFullCert fullCert, bool saveScriptProperty)
        {
            if (_scriptCode == null)
                return;
            xmlWr.WriteStartElement(strScriptXMLNode);
            xmlWr.WriteAttributeString("enabled", XmlConvert.ToString(_scriptEnabled));
            xmlWr.WriteAttributeString("task", _scriptTask);
            // With a full certificate the file name is left out, so the source is embedded
            // encrypted and the written script no longer depends on the file.
            xmlWr.WriteAttributeString("file", fullCert != null ? "" : _scriptCode.FileName);
            xmlWr.WriteAttributeString("readOnly", XmlConvert.ToString(_scriptCode.ReadOnly));
            xmlWr.WriteAttributeString("encrypted", XmlConvert.ToString(fullCert != null || _scriptCode.IsEncrypted));
            // Encrypts the plain source with the full key; without a certificate, file-based code
            // writes no Source element and is reloaded through the file attribute.
            if (fullCert != null)
                xmlWr.WriteElementString(strSourceXMLNode, Cryptography.EncryptString(PlainSource(), fullCert.FullKey));
            else if (!_scriptCode.FileBased)
                xmlWr.WriteElementString(strSourceXMLNode, _scriptCode.Source);
            if (saveScriptProperty)
            {
                // Writes the bag's current values in invariant form, matching what
                // DeserializeScript reads back into the saved properties.
                foreach (KeyValuePair<string, object> value in ScriptPropertyBag.Values)
                {
                    xmlWr.WriteStartElement(strPropertyXMLNode);
                    xmlWr.WriteAttributeString("name", value.Key);
                    xmlWr.WriteAttributeString("value", Convert.ToString(value.Value, CultureInfo.InvariantCulture));
                    xmlWr.WriteEndElement();
                }
            }
            if (_scriptCodeInfo != null)
            {
                (fullCert != null ? fullCert.Cert : _scriptCodeInfo.Cert).ToXml(xmlWr);
                _scriptCodeInfo.ScriptCert.ToXml(xmlWr, null);
            }
            xmlWr.WriteEndElement();
        }

        /// <summary>Writes the object as a template: with its script, encrypted with the developer's full certificate when one is given.</summary>
        public void SerializeTemplate(XmlWriter xmlWr, RenroNorFullCert fullCert, bool saveScriptProperty)
        {
            Serialize(xmlWr, Items, Name, ZOrderBase, false, fullCert, saveScriptProperty);
        }

        /// <summary>Reads the script element written by SerializeScript; the reader stands on it.</summary>
        protected void DeserializeScript(XmlReader reader)
        {
            // A missing enabled attribute means true; missing readOnly and encrypted mean false.
            bool enabled = reader["enabled"] == null || XmlConvert.ToBoolean(reader["enabled"]);
            string task = reader["task"];
            string file = reader["file"] ?? "";
            bool readOnly = reader["readOnly"] != null && XmlConvert.ToBoolean(reader["readOnly"]);
            bool encrypted = Encrypted(reader);
            string source = "";
            RenroNorCert cert = new RenroNorCert();
            SLTitleScriptCert scriptCert = null;
            // Cleared so that only the Property elements of this element are restored at the next
            // compile.
            _savedScriptProperties.Clear();
            using (XmlReader script = reader.ReadSubtree())
            {
                // The first Read moves onto the Script element inside the subtree, the second onto
                // its first child.
                script.Read();
                script.Read();
                while (!script.EOF)
                {
                    // Branches that read an element leave the reader past it, so only non-element
                    // nodes need an explicit Read.
                    if (script.NodeType != XmlNodeType.Element)
                        script.Read();
                    else if (script.Name == strSourceXMLNode)
                        source = script.ReadElementContentAsString();
                    else if (script.Name == strPropertyXMLNode)
                    {
                        _savedScriptProperties[script["name"]] = script["value"];
                        script.Skip();
                    }
                    else if (script.Name == SLTitleScriptCert.strXmlRootName && !Encrypted(script))
                        scriptCert = SLTitleScriptCert.FromXml(script, null);
                    else if (script.Name == RenroNorCert.strXmlRootName && Encrypted(script))
                        cert.CipherText = script.ReadString().Trim();   // read only with the root key, which is not here
                    else
                        script.Skip();
                }
            }
            // Without a stored script certificate, one is made as CreateScript does, from the
            // assembly version and the object's name.
            if (scriptCert == null)
            {
                scriptCert = new SLTitleScriptCert(typeof(TitleObjectBase).Assembly.GetName().Version.ToString());
                scriptCert.ScriptName = Name;
            }
            _scriptCodeInfo = new ScriptCodeInfo(cert, scriptCert);
            _scriptEnabled = enabled;
            ScriptTask = task;
            ScriptCode code;
            try
            {
                // A file attribute takes precedence over embedded source, and the script is not
                // compiled here.
                code = file.Length != 0 ? ScriptCode.FromFile(file, readOnly) : new ScriptCode(source, "", readOnly, encrypted);
            }
            catch (System.IO.IOException ex)
            {
                TitleLog.PutEntry(EntryType.Error, ex.Message);
                // A file that cannot be read is logged and replaced by empty read-only code that
                // keeps the file name, so the object still loads.
                code = new ScriptCode("", file, true, false);
            }
            _scriptCode = code;
        }

        private static bool Encrypted(XmlReader reader)
        {
            // Used on the Script element and on certificate child elements alike; a missing
            // attribute counts as false.
            return reader["encrypted"] != null && XmlConvert.ToBoolean(reader["encrypted"]);
        }

        /// <summary>An error that the engine gave without a place in the source.</summary>
        class ScriptError : IJSVsaError
        {
            /// <summary>
            /// Built by CompileScript when an engine exception carries no error; line, columns and
            /// severity are all zero.
            /// </summary>
            public ScriptError(IJSVsaItem item, string description)
            {
                SourceItem = item;
                Description = description;
            }

            public IJSVsaItem SourceItem { get; private set; }
            public string LineText { get { return ""; } }
            public int Line { get { return 0; } }
            public int StartColumn { get { return 0; } }
            public int EndColumn { get { return 0; } }
            public int Severity { get { return 0; } }
            public string Description { get; private set; }
        }
    }
}
