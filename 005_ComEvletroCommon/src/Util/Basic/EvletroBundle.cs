/*
 * Wraps a string-keyed object dictionary with typed reads that return a default when a key is
 * missing, holds null, or holds a value of another type.
 */
namespace Com.Evletro.Common.Util.Basic
{
	using System;
	using System.Collections.Generic;
	using Com.Evletro.Common.Extensions;

    public class EvletroBundle
    {
		Dictionary<String, Object> _dict = new Dictionary<string, object>();

		public EvletroBundle(Dictionary<string, object> dict=null)
		{
			if(dict != null)
			{
				// The caller's dictionary is kept by reference, so changes made through either
				// side are shared.
				_dict = dict;
			}
		}

        public EvletroBundle(String key, Object obj)
        {
            _dict.Add(key, obj);
        }

        public Object GetObject(String key, Object defaultValue = null)
        {
            if (_dict.ContainsKey(key))
            {
                var value = _dict[key];
                return value == null ? defaultValue : value;
            }
            return defaultValue;
        }

		public T GetValue<T>(String key, T defaultValue = default(T))
		{
			var obj = GetObject(key, defaultValue);
			try
			{
				// Unboxing must match exactly: a stored int read with GetValue<long> throws here,
				// is logged, and yields the default.
				return (T)obj;
			}
			catch(InvalidCastException e)
			{
				EvletroLogger.e("EvletroBundle: ["+key+"] | value can not cast to "+typeof(T).Name+"\n"+e.Message);
				return defaultValue;
			}
		}

		public void PutValue(string key, object value)
		{
			_dict.AddOrReplace(key, value);
		}

		public Boolean HasValue(string key)
		{
			return _dict.ContainsKey(key);
		}

		public void RemoveAll()
		{
			_dict.Clear();
		}

		public void Remove(string key)
		{
			_dict.Remove(key);
		}
    }
}
