/*
 * Stand-in for the VSA script engine of Microsoft.JScript (namespace Microsoft.JScript.Vsa), which Mono does not
 * have. Only the members the project calls: a site, code and global items, compile with errors (line and column)
 * reported to the site, run, and the call of a script's global function by name (the real engine is reached
 * through reflection over the compiled assembly instead). The scripts run in the Jint JavaScript interpreter, so
 * the JScript that both understand (ES5: no type annotations, classes or imports) compiles and runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Parser;
using Jint.Runtime;

namespace Microsoft.JScript.Vsa
{
    public enum JSVsaItemType
    {
        AppGlobal,
        Code
    }

    public enum JSVsaItemFlag
    {
        None
    }

    /// <summary>The host's side of the engine: hears compile errors and hands over the global objects.</summary>
    public interface IJSVsaSite
    {
        /// <summary>Returns false to stop the compile at this error.</summary>
        bool OnCompilerError(IJSVsaError error);

        object GetGlobalInstance(string name);
    }

    public interface IJSVsaItem
    {
        string Name { get; }
        JSVsaItemType ItemType { get; }
    }

    public interface IJSVsaCodeItem : IJSVsaItem
    {
        string SourceText { get; set; }
    }

    public interface IJSVsaItems : IEnumerable
    {
        IJSVsaItem this[string name] { get; }
        IJSVsaItem CreateItem(string name, JSVsaItemType itemType, JSVsaItemFlag itemFlag);
    }

    public interface IJSVsaError
    {
        IJSVsaItem SourceItem { get; }
        string LineText { get; }
        int Line { get; }
        int StartColumn { get; }
        int EndColumn { get; }
        /// <summary>0 for an error, above 0 for a warning.</summary>
        int Severity { get; }
        string Description { get; }
    }

    /// <summary>A failure of the engine, or an error the running script threw; Error tells where, when known.</summary>
    public class JSVsaException : Exception
    {
        public JSVsaException(string message, IJSVsaError error, Exception inner)
            : base(message, inner)
        {
            Error = error;
        }

        public IJSVsaError Error { get; private set; }
    }

    class VsaItem : IJSVsaCodeItem
    {
        public VsaItem(string name, JSVsaItemType itemType)
        {
            Name = name;
            ItemType = itemType;
        }

        public string Name { get; private set; }
        public JSVsaItemType ItemType { get; private set; }
        public string SourceText { get; set; }
    }

    class VsaItems : IJSVsaItems
    {
        internal readonly List<VsaItem> list = new List<VsaItem>();

        public IJSVsaItem this[string name]
        {
            get { return list.Find(i => i.Name == name); }
        }

        public IJSVsaItem CreateItem(string name, JSVsaItemType itemType, JSVsaItemFlag itemFlag)
        {
            if (this[name] != null)
                throw new JSVsaException("Item already exists: " + name, null, null);
            VsaItem item = new VsaItem(name, itemType);
            list.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    class VsaError : IJSVsaError
    {
        public VsaError(IJSVsaItem item, string source, int line, int column, string description)
        {
            SourceItem = item;
            Line = line;
            StartColumn = column;
            EndColumn = column + 1;
            Description = description;
            string[] lines = (source ?? "").Split('\n');
            LineText = line >= 1 && line <= lines.Length ? lines[line - 1].TrimEnd('\r') : "";
        }

        public IJSVsaItem SourceItem { get; private set; }
        public string LineText { get; private set; }
        public int Line { get; private set; }
        public int StartColumn { get; private set; }
        public int EndColumn { get; private set; }
        public int Severity { get { return 0; } }
        public string Description { get; private set; }
    }

    /// <summary>The JScript engine: parses every code item on Compile, runs their global code on Run.</summary>
    public class VsaEngine
    {
        private readonly VsaItems _items = new VsaItems();
        private readonly List<KeyValuePair<VsaItem, Jint.Parser.Ast.Program>> _programs = new List<KeyValuePair<VsaItem, Jint.Parser.Ast.Program>>();
        private Engine _engine;

        public IJSVsaSite Site { get; set; }

        public IJSVsaItems Items
        {
            get { return _items; }
        }

        public bool IsCompiled { get; private set; }
        public bool IsRunning { get; private set; }

        public void InitNew()
        {
            if (Site == null)
                throw new JSVsaException("The engine has no site", null, null);
            Reset();
        }

        /// <summary>Parses the code items; each error goes to the site. True when all parsed.</summary>
        public bool Compile()
        {
            Reset();
            bool ok = true;
            foreach (VsaItem item in _items.list)
            {
                if (item.ItemType != JSVsaItemType.Code)
                    continue;
                try
                {
                    _programs.Add(new KeyValuePair<VsaItem, Jint.Parser.Ast.Program>(item,
                        new JavaScriptParser().Parse(item.SourceText ?? "", new ParserOptions { Source = item.Name, Tolerant = false })));
                }
                catch (ParserException ex)
                {
                    ok = false;
                    if (!Site.OnCompilerError(new VsaError(item, item.SourceText, ex.LineNumber, ex.Column, ex.Description)))
                        break;
                }
            }
            IsCompiled = ok;
            if (!ok)
                _programs.Clear();
            return ok;
        }

        /// <summary>Puts the global items in scope and runs the global code of the compiled items.</summary>
        public void Run()
        {
            if (!IsCompiled)
                throw new JSVsaException("The engine is not compiled", null, null);
            _engine = new Engine(options => options.AllowClr());
            foreach (VsaItem item in _items.list)
            {
                if (item.ItemType == JSVsaItemType.AppGlobal)
                    _engine.SetValue(item.Name, Site.GetGlobalInstance(item.Name));
            }
            IsRunning = true;
            foreach (KeyValuePair<VsaItem, Jint.Parser.Ast.Program> program in _programs)
                Call(program.Key, () => _engine.Execute(program.Value));
        }

        /// <summary>Whether the running script has a global function of this name.</summary>
        public bool HasFunction(string name)
        {
            return IsRunning && _engine.GetValue(name).Is<Jint.Native.Function.FunctionInstance>();
        }

        /// <summary>Calls a global function of the running script; returns its result as a CLR value.</summary>
        public object Invoke(string name, params object[] args)
        {
            if (!IsRunning)
                throw new JSVsaException("The engine is not running", null, null);
            JsValue result = JsValue.Undefined;
            Call(_programs.Count > 0 ? _programs[0].Key : null, () => result = _engine.Invoke(name, args));
            return result.ToObject();
        }

        /// <summary>The global variables of the running script that hold a string, number or boolean.</summary>
        public IDictionary<string, object> GetGlobalValues()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!IsRunning)
                return values;
            foreach (KeyValuePair<VsaItem, Jint.Parser.Ast.Program> program in _programs)
                foreach (var declaration in program.Value.VariableDeclarations)
                    foreach (var declarator in declaration.Declarations)
                    {
                        JsValue value = _engine.GetValue(declarator.Id.Name);
                        if (value.IsString() || value.IsNumber() || value.IsBoolean())
                            values[declarator.Id.Name] = value.ToObject();
                    }
            return values;
        }

        public void SetGlobalValue(string name, object value)
        {
            if (IsRunning)
                _engine.SetValue(name, value);
        }

        private void Call(VsaItem item, Action action)
        {
            try
            {
                action();
            }
            catch (JavaScriptException ex)
            {
                string source = item != null ? item.SourceText : null;
                throw new JSVsaException(ex.Message, new VsaError(item, source, ex.LineNumber, ex.Column, ex.Message), ex);
            }
            catch (Exception ex)
            {
                if (ex is JSVsaException)
                    throw;
                throw new JSVsaException((ex is System.Reflection.TargetInvocationException ? ex.InnerException : ex).Message, null, ex);
            }
        }

        public void Reset()
        {
            _engine = null;
            _programs.Clear();
            IsCompiled = false;
            IsRunning = false;
        }

        public void Close()
        {
            Reset();
            _items.list.Clear();
            Site = null;
        }
    }
}
