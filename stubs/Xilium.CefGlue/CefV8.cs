// Stand-in for Xilium.CefGlue's V8 classes: a page's global object holds values by name, and a function
// made by CreateFunction is called through its handler. Messages between the page and the browser
// carry string lists.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public sealed class CefV8Context
    {
        private readonly CefV8Value _global = new CefV8Value("object", null, null);

        internal CefV8Context()
        {
        }

        public CefV8Value GetGlobal()
        {
            return _global;
        }
    }

    public sealed class CefV8Value
    {
        private readonly Dictionary<string, CefV8Value> _values = new Dictionary<string, CefV8Value>();
        private readonly string _kind;
        private readonly string _string;

        internal CefV8Value(string kind, string value, CefV8Handler handler)
        {
            _kind = kind;
            _string = value;
            Handler = handler;
        }

        internal CefV8Handler Handler { get; private set; }

        internal string Name
        {
            get { return _string; }
        }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            return new CefV8Value("function", name, handler);
        }

        public static CefV8Value CreateUndefined()
        {
            return new CefV8Value("undefined", null, null);
        }

        public static CefV8Value CreateString(string value)
        {
            return new CefV8Value("string", value, null);
        }

        public static CefV8Value CreateNull()
        {
            return new CefV8Value("null", null, null);
        }

        public bool IsUndefined
        {
            get { return _kind == "undefined"; }
        }

        public bool IsNull
        {
            get { return _kind == "null"; }
        }

        public bool IsString
        {
            get { return _kind == "string"; }
        }

        public string GetStringValue()
        {
            return IsString ? _string : null;
        }

        public CefV8Value GetValue(string key)
        {
            CefV8Value value;
            return _values.TryGetValue(key, out value) ? value : CreateUndefined();
        }

        /// <summary>
        /// The attribute is ignored and the value is always stored, unlike CEF, which applies the
        /// attribute to the property.
        /// </summary>
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            _values[key] = value;
            return true;
        }
    }

    public abstract class CefV8Handler
    {
        protected CefV8Handler()
        {
        }

        protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);

        internal bool Call(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            return Execute(name, obj, arguments, out returnValue, out exception);
        }
    }

    [Flags]
    public enum CefV8PropertyAttribute
    {
        None = 0,
        ReadOnly = 1,
        DontEnum = 2,
        DontDelete = 4,
    }

    public sealed class CefProcessMessage
    {
        private CefProcessMessage(string name)
        {
            Name = name;
            Arguments = new CefListValue();
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name);
        }

        public string Name { get; private set; }

        public CefListValue Arguments { get; private set; }
    }

    public sealed class CefListValue
    {
        private readonly List<string> _values = new List<string>();

        internal CefListValue()
        {
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public string GetString(int index)
        {
            return _values[index];
        }

        public bool SetString(int index, string value)
        {
            while (_values.Count <= index)
            {
                _values.Add(null);
            }
            _values[index] = value;
            return true;
        }
    }
}
