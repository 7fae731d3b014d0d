/*
 * Turns lists and dictionaries into comma-separated text and back, using the invariant culture in
 * both directions. Both serializers reuse one static StringBuilder, which is emptied at the start
 * of each call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class UtilsPlayerPrefs
{
	private static StringBuilder _builder = new StringBuilder();

	public static string SerializeList<T>(IList<T> list)
	{
		_builder.Length = 0;

		foreach(T item in list)
		{
			_builder.AppendFormat(CultureInfo.InvariantCulture, "{0},", item);
		}

		if(_builder.Length == 0)
		{
			return string.Empty;
		}

		// Trims the trailing comma, e.g. {1, 2, 3} gives "1,2,3".
		_builder.Length -= 1;

		return _builder.ToString();
	}

	public static IList<T> DeserializeList<T>(string data)
	{
		List<T> list = new List<T>();
		
		// Items must hold no comma. An item that fails to convert is skipped silently, so "1,x,3"
		// read as int gives [1, 3].
		string[] items = data.Split(',');

		for(int i = 0, j = items.Length; i < j; i++)
		{
			try
			{
				list.Add((T)Convert.ChangeType(items[i], typeof(T), CultureInfo.InvariantCulture));
			}
			catch
			{
			}
		}

		return list;
	}

	public static string SerializeDictionary<K, V>(IDictionary<K, V> dict)
	{
		_builder.Length = 0;

		foreach(KeyValuePair<K, V> pair in dict)
		{
			_builder.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1},", pair.Key, pair.Value);
		}

		if(_builder.Length == 0)
		{
			return string.Empty;
		}

		_builder.Length -= 1;

		return _builder.ToString();
	}

	public static IDictionary<K, V> DeserializeDictionary<K, V>(string data)
	{
		Dictionary<K, V> dict = new Dictionary<K, V>();

		string[] items = data.Split(',');

		for(int i = 0, j = items.Length; i < j; i++)
		{
			// A pair without a colon, a failed conversion or a duplicate key throws and is
			// skipped; text after a second colon is ignored.
			string[] pair = items[i].Split(':');

			try
			{
				K key = (K)Convert.ChangeType(pair[0], typeof(K), CultureInfo.InvariantCulture);
				V value = (V)Convert.ChangeType(pair[1], typeof(V), CultureInfo.InvariantCulture);

				dict.Add(key, value);
			}
			catch
			{
			}
		}

		return dict;
	}
}
