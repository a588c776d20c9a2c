/*
 * Holds a calibration record (a name, an optional saved Viewport, a lock flag and an optional
 * coefficient array) and moves it to and from an Object-keyed dictionary. Serialize creates an
 * empty dictionary and lets the virtual FillDictionary add entries. ReadFromDictionary reads the
 * same keys back, and any missing key resets its field. Every key and default comes from
 * PackedStringReader or PackedDataReader, so the writing and reading sides stay matched only while
 * they use the same stored entries.
 */
using System;
using System.Collections.Generic;

namespace App.Imaging
{
	class CalibrationState
	{
		public String Name;
		public Viewport SavedViewport;
		public bool IsLocked;
		public double[] Coefficients;
		/// <summary>
		/// Name and SavedViewport start null, and Coefficients keeps its default null; the two
		/// constructors take IsLocked from different stored flags, so their default lock state can
		/// differ.
		/// </summary>
		public CalibrationState()
		{
			Name = null;
			SavedViewport = null;
			IsLocked = (PackedDataReader.ReadInt32(17620) != 0);
		}

		public CalibrationState(String name)
		{
			Name =name;
			SavedViewport = null;
			IsLocked = (PackedDataReader.ReadInt32(17624) != 0);
		}

		/// <summary>
		/// The dictionary from ExporterHolder.Create is returned rather than the FillDictionary
		/// result; in the shown overrides these are the same object.
		/// </summary>
		public Dictionary<Object,Object> Serialize()
		{
			Dictionary<Object,Object> dictionary =ExporterHolder.Create();
			Dictionary<Object,Object> filled =  FillDictionary(dictionary);
			return dictionary;
		}

		public virtual Dictionary<Object,Object> FillDictionary(Dictionary<Object,Object> dictionary)
		{
			// The name entry is added only when HasValidName returns false.
			if (!HasValidName())
			{
				Lattice.Invoke(dictionary, PackedStringReader.ReadString(30657), Name);
			}
			// A null viewport sends its key to SelfHolder015.Invoke, so a reused dictionary
			// carries no viewport entry left from earlier.
			if (SavedViewport != null)
			{
				Lattice.Invoke(dictionary, PackedStringReader.ReadString(30670), DrawingHelper.Point3DToMap(SavedViewport));
			}
			else
			{
				bool removed =SelfHolder015.Invoke(dictionary, PackedStringReader.ReadString(30670));
			}
			Lattice.Invoke(dictionary, PackedStringReader.ReadString(30679), (Object)IsLocked);
			if (Coefficients != null)
			{
				System.Collections.ArrayList list =StaticHolder091.Create();
				// Start index and step both come from stored values, so which coefficients reach
				// the list depends on them, not only on the array length.
				for (int index = PackedDataReader.ReadInt32(17584); index < Coefficients.Length; index += PackedDataReader.ReadInt32(17588))
				{
					int position =SchemaHolder.Invoke(list, (Object)Coefficients[index]);
				}
				Lattice.Invoke(dictionary, PackedStringReader.ReadString(30690), list);
			}
			// Both key and value of this entry are fixed stored strings, so it is the same in
			// every output.
			Lattice.Invoke(dictionary, PackedStringReader.ReadString(30709), PackedStringReader.ReadString(30720));
			return dictionary;
		}

		/// <summary>
		/// Expects values in Newtonsoft.Json forms, such as a dictionary parsed from JSON; the
		/// viewport and coefficient casts throw InvalidCastException for any other non-null type.
		/// </summary>
		public virtual void ReadFromDictionary(Dictionary<Object,Object> dictionary)
		{
			if (InstanceHolder118.Invoke(dictionary, PackedStringReader.ReadString(30657)))
			{
				Name = (String)SingletonHolder035.Invoke(dictionary, PackedStringReader.ReadString(30657));
			}
			else
			{
				Name = null;
			}
			if (InstanceHolder118.Invoke(dictionary, PackedStringReader.ReadString(30670)))
			{
				SavedViewport =DrawingHelper.MapToPoint3D(((Newtonsoft.Json.Linq.JToken)(Newtonsoft.Json.Linq.JObject)SingletonHolder035.Invoke(dictionary, PackedStringReader.ReadString(30670))).ToObject<Dictionary<Object,Object>>());
			}
			else
			{
				SavedViewport = null;
			}
			if (InstanceHolder118.Invoke(dictionary, PackedStringReader.ReadString(30679)))
			{
				IsLocked = (bool)SingletonHolder035.Invoke(dictionary, PackedStringReader.ReadString(30679));
			}
			else
			{
				// A missing lock key falls back to a stored flag, which is read separately from
				// the constructors' flags.
				IsLocked = (PackedDataReader.ReadInt32(17592) != 0);
			}
			if (InstanceHolder118.Invoke(dictionary, PackedStringReader.ReadString(30690)))
			{
				Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)SingletonHolder035.Invoke(dictionary, PackedStringReader.ReadString(30690));
				// If the key is present but its value is null, Coefficients keeps whatever it held
				// before.
				if (array != null)
				{
					// The buffer size is a stored value rather than array.Count, so the incoming
					// array must not hold more elements than that size.
					Coefficients = new double[PackedDataReader.ReadInt32(17596)];
					int index = PackedDataReader.ReadInt32(17600);
					System.Collections.Generic.IEnumerator<Newtonsoft.Json.Linq.JToken> enumerator =Urchin.Invoke(array);
					try
					{
						while (SelfHolder109.Invoke(enumerator))
						{
							Newtonsoft.Json.Linq.JValue value = (Newtonsoft.Json.Linq.JValue)(Object)RouteTableHolder.Invoke(enumerator);
							Coefficients[index] = ((Newtonsoft.Json.Linq.JToken)value).ToObject<double>();
							index += PackedDataReader.ReadInt32(17604);
						}
					} finally
					{
						if (enumerator != null)
						{
							Uplink.Invoke(enumerator);
						}
					}
				}
			}
			else
			{
				Coefficients = null;
			}
		}

		/// <summary>
		/// A null name yields a stored flag; otherwise a length-like value from the InstanceHolder
		/// calls is compared with a stored threshold, and the 1/0 outcome is matched against
		/// another stored value.
		/// </summary>
		public bool HasValidName()
		{
			if (Name != null)
			{
				return ((InstanceHolder18.Invoke(InstanceHolder67.Invoke(Name)) > PackedDataReader.ReadInt32(17608)) ? 1 : 0) == PackedDataReader.ReadInt32(17612);
			}
			return PackedDataReader.ReadInt32(17616) != 0;
		}
	}
}
