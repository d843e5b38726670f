/*
 * Writes JSON text straight into one StringBuilder, with no object tree, as the caller calls
 * Begin, Append and End methods in document order. Each open object pushes a member counter and
 * each open array pushes an element counter, and the top counter decides whether a comma goes
 * before the next item. The key/value writers call BeginValue and EndValue themselves.
 * BeginObject, BeginNamedObject and array elements leave the comma step to the caller.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class JSONBuilder
{
	private StringBuilder pStr;

	/// <summary>
	/// The top entry counts members already written in the innermost open object; EndObject pops
	/// it, so Begin and End calls must pair.
	/// </summary>
	private List<int> objectCounterStack = new List<int>(16);
	/// <summary>
	/// The top entry counts elements already written in the innermost open array.
	/// </summary>
	private List<int> arrayElementCounterStack = new List<int>(16);

	public JSONBuilder(int pStringBufferSize = 8192)
	{
		pStr = new StringBuilder(pStringBufferSize);
	}

	public void Clear()
	{
		objectCounterStack.Clear();
		pStr.Length = 0;
	}

	public override string ToString()
	{
		return pStr.ToString();
	}

	public void BeginNamedObject(string pObjectName)
	{
		pStr.Append("\"");
		pStr.Append(pObjectName);
		pStr.Append("\":");
		pStr.Append("{");

		objectCounterStack.Add(0);
	}

	public void BeginObject()
	{
		pStr.Append("{");

		objectCounterStack.Add(0);
	}

	public void EndObject()
	{
		pStr.Append("}");

		objectCounterStack.RemoveAt(objectCounterStack.Count - 1);
	}

	public void BeginValue()
	{
		// A comma goes before every member but the first: after {"a":1 the counter is 1, so the
		// next member starts with a comma.
		if(objectCounterStack[objectCounterStack.Count - 1] > 0)
		{
			pStr.Append(",");
		}
	}

	public void EndValue()
	{
		objectCounterStack[objectCounterStack.Count - 1]++;
	}

	public void AppendValue(string pKey, string pValue)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":\"");
		AppendEscaped(pValue);
		pStr.Append("\"");

		EndValue();
	}

	public void AppendValue(string pKey, bool pValue)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":");
		pStr.Append(pValue == true ? "true" : "false");

		EndValue();
	}

	public void AppendValue(string pKey, int pValue)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":");
		pStr.Append(System.Convert.ToString(pValue));

		EndValue();
	}

	public void AppendValue(string pKey, float pValue)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":");

		string lValue = System.Convert.ToString(pValue, System.Globalization.CultureInfo.InvariantCulture);
		pStr.Append(lValue);

		// Whole numbers get ".0" so they read as floating point: 3f formats as "3" and is written
		// as 3.0, while 1E+10 already has an exponent and stays as it is.
		if(lValue.IndexOf('.') == -1 && lValue.IndexOf('e') == -1 && lValue.IndexOf('E') == -1)
		{
			pStr.Append(".0");
		}

		EndValue();
	}

	public void AppendValue(string pKey, Vector3 pValue)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":[");
		pStr.Append(System.Convert.ToString(pValue.x, System.Globalization.CultureInfo.InvariantCulture));
		pStr.Append(",");
		pStr.Append(System.Convert.ToString(pValue.y, System.Globalization.CultureInfo.InvariantCulture));
		pStr.Append(",");
		pStr.Append(System.Convert.ToString(pValue.z, System.Globalization.CultureInfo.InvariantCulture));
		pStr.Append("]");

		EndValue();
	}

	public void BeginArray(string pKey)
	{
		BeginValue();

		pStr.Append("\"");
		pStr.Append(pKey);
		pStr.Append("\":[");

		// Opens an element counter; the array counts as a member of the enclosing object only when
		// EndArray calls EndValue.
		arrayElementCounterStack.Add(0);
	}

	public void EndArray()
	{
		pStr.Append("]");

		EndValue();

		arrayElementCounterStack.RemoveAt(arrayElementCounterStack.Count - 1);
	}

	public void BeginArrayElement()
	{
		if(arrayElementCounterStack[arrayElementCounterStack.Count - 1] > 0)
		{
			pStr.Append(",");
		}
	}

	public void EndArrayElement()
	{
		arrayElementCounterStack[arrayElementCounterStack.Count - 1]++;
	}

	private void AppendEscaped(string pValue)
	{
		// A null value writes nothing, so it ends up as an empty quoted string.
		if(pValue == null)
		{
			return;
		}

		foreach(char c in pValue)
		{
			switch(c)
			{
				case '"': pStr.Append("\\\""); break;
				case '\\': pStr.Append("\\\\"); break;
				case '\n': pStr.Append("\\n"); break;
				case '\r': pStr.Append("\\r"); break;
				case '\t': pStr.Append("\\t"); break;
				default:
					if(c < ' ')
					{
						pStr.Append("\\u");
						pStr.Append(((int)c).ToString("x4"));
					}
					else
					{
						pStr.Append(c);
					}
					break;
			}
		}
	}
}
