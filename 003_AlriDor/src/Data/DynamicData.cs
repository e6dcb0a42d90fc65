/*
 * Stores arbitrary named values in a dictionary and exposes them both as dynamic members and
 * through Set and Get. Those helpers build their own binders to call the same TrySetMember and
 * TryGetMember overrides.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace AlriDor.Data
{
	public class DynamicDataObject : DynamicObject
	{
		private readonly Dictionary<string, object> dictionary
			= new Dictionary<string, object>();

		public int Count
		{
			get
			{
				return dictionary.Count;
			}
		}

		public IEnumerable<string> GetColumnNames()
		{
			return dictionary.Keys;
		}

		public void Set(string propertyName, object value)
		{
			TrySetMember(new DynamicObjectSetMemberBinder(propertyName, false), value);
		}

		public object Get(string propertyName)
		{
			object result;
			// A missing name leaves result null, so Get returns null rather than throwing. Names
			// are case-sensitive because the dictionary uses the default comparer.
			TryGetMember(new DynamicObjectGetMemberBinder(propertyName, false), out result);
			return result;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			string name = binder.Name;
			return dictionary.TryGetValue(name, out result);
		}

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			string name = binder.Name;
			// Setting an existing name overwrites its value.
			dictionary[name] = value;

			return true;
		}
	}

	public class DynamicObjectGetMemberBinder : GetMemberBinder
	{
		public DynamicObjectGetMemberBinder(string name, bool ignoreCase)
			: base(name, ignoreCase)
		{
		}
		/// <summary>
		/// Get and Set call the overrides directly, so they do not rely on this fallback.
		/// </summary>
		public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject errorSuggestion)
		{
			return target;
		}
	}

	public class DynamicObjectSetMemberBinder : SetMemberBinder
	{
		public DynamicObjectSetMemberBinder(string name, bool ignoreCase)
			: base(name, ignoreCase)
		{
		}
		public override DynamicMetaObject FallbackSetMember(DynamicMetaObject target, DynamicMetaObject value, DynamicMetaObject errorSuggestion)
		{
			return target;
		}
	}
}
