/*
 * Subclass of CalibrationState that adds no fields. Its constructors and both serialization
 * overrides pass straight to the base class, so it reads and writes exactly the same dictionary
 * entries.
 */
using System;
using System.Collections.Generic;

namespace App.Imaging
{
	class CalibrationStateWithName : CalibrationState
	{
		public CalibrationStateWithName()
			: base()
		{
		}

		public CalibrationStateWithName(String name)
			: base(name)
		{
		}

		/// <summary>
		/// Returns the caller's dictionary after the base class has filled it.
		/// </summary>
		public override Dictionary<Object,Object> FillDictionary(Dictionary<Object,Object> dictionary)
		{
			base.FillDictionary(dictionary);
			return dictionary;
		}

		public override void ReadFromDictionary(Dictionary<Object,Object> dictionary)
		{
			base.ReadFromDictionary(dictionary);
		}
	}
}
