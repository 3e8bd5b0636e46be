// Stand-in for the game server's client library: call results, parameters and settings types.
using System;
using System.Collections.Generic;
using LitJson;

namespace BackEnd
{
    public class BackendReturnObject
    {
        string statusCode, errorCode, message, returnValue;

        internal BackendReturnObject(string statusCode, string errorCode, string message, string returnValue)
        {
            this.statusCode = statusCode;
            this.errorCode = errorCode;
            this.message = message;
            this.returnValue = returnValue;
        }

        /// <summary>
        /// Only Google is defined here, while the BackEnd SDK's FederationType also names other
        /// sign-in providers such as Apple and Facebook.
        /// </summary>
        public bool IsSuccess() => statusCode != null && statusCode.StartsWith("2");
        public string GetStatusCode() => statusCode;
        public string GetMessage() => message;
        public string GetReturnValue() => returnValue;
        public JsonData GetReturnValuetoJSON() => JsonMapper.ToObject(string.IsNullOrEmpty(returnValue) ? "{}" : returnValue);

        public void Clear()
        {
            statusCode = errorCode = message = null;
            returnValue = string.Empty;
        }

        public override string ToString() =>
            string.Format("StatusCode : {0}\nErrorCode : {1}\nMessage : {2}\nReturnValue : {3}", statusCode, errorCode, message, returnValue);
    }

    public class Param
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Param Add(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public Dictionary<string, object> GetValue() => values;

        public string GetJson()
        {
            var j = BackendServer.Obj();
            foreach (var kv in values) j[kv.Key] = Cell(kv.Value);
            return j.ToJson();
        }

        internal static JsonData Cell(object v)
        {
            var c = BackendServer.Obj();
            switch (v)
            {
                case null: c["NULL"] = true; break;
                case bool b: c["BOOL"] = b; break;
                case int or short or byte or sbyte or ushort: c["N"] = Convert.ToInt32(v); break;
                case long or uint or ulong: c["N"] = Convert.ToInt64(v); break;
                case float or double or decimal: c["N"] = Convert.ToDouble(v); break;
                default: c["S"] = v.ToString(); break;
            }
            return c;
        }
    }

    public enum FederationType { Google }

    public class TheBackendSettings
    {
        public bool isDevelop;
    }
}

namespace BackEnd.Tcp
{
    public class TcpPlaceholder { }
}

namespace BackEnd.Util
{
    public class UtilPlaceholder { }
}
