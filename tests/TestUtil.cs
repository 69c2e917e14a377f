/*
 * Reflection helpers that let tests read and write non-public instance fields and invoke methods
 * by name, such as the form's private click handler.
 */
using System.Reflection;

namespace Buzzic.Tests
{
	internal static class TestUtil
	{
		internal static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		internal static void SetField(object o, string name, object value)
		{
			o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
		}

		internal static object Call(object o, string name, params object[] args)
		{
			// Unlike the field helpers, Call also finds public methods.
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);
		}
	}
}
