/*
 * Builds and describes the tiers a user can pick from. Each tier is a min/max value range with a
 * kind, a quantity and an optional label. BuildAllTiers joins, in order, the fixed tiers read from
 * PackedDataReader (some groups are added only for certain license levels), the tiers saved in
 * EncryptedSettingsStore, an optional override tier and one trailing custom entry. MinAmount and
 * MaxAmount turn the raw values into whole amounts through ComputeAmount, and DisplayText turns
 * those into text. AddCustomTierIfMissing saves a tier through ToDictionary under the same
 * settings key that LoadCustomTiers reads back, and skips it when an equal tier already exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Imaging
{
    public class PriceTier
    {
        private double minValue;

        private double maxValue;

        private ChoiceKind kind;

        /// <summary>
        /// Serves as the scale that MinAmount and MaxAmount pass to ComputeAmount, and is part of
        /// the equality test in AddCustomTierIfMissing.
        /// </summary>
        public long quantity;

        public bool isPercent;

        private string label;

        private bool showValuesWithLabel;

        /// <summary>
        /// Marks the catch-all entry; when set, DisplayText returns one fixed string and ignores
        /// both the range and the label.
        /// </summary>
        public bool isCustom;

        public PriceTier(double minValue, double maxValue, ChoiceKind kind, long quantity, bool isPercent, string label)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.kind = kind;
            this.quantity = quantity;
            this.isPercent = isPercent;
            this.label = label;
            // These two flags come from stored data, not from parameters; BuildAllTiers overwrites
            // isCustom and LoadCustomTiers overwrites showValuesWithLabel after construction.
            isCustom = PackedDataReader.ReadInt32(15068) != 0;
            showValuesWithLabel = PackedDataReader.ReadInt32(15072) != 0;
        }

        /// <summary>
        /// Recomputed on every read, so a change to quantity shows up at once in the amounts and in
        /// DisplayText.
        /// </summary>
        public int MinAmount => ComputeAmount(minValue, kind, quantity);

        public int MaxAmount => ComputeAmount(maxValue, kind, quantity);

        public string DisplayText
        {
            get
            {
                if (isCustom)
                {
                    return PackedStringReader.ReadString(28549);
                }
                string text = null;
                // Only the kind equal to this stored value shows converted whole amounts; every
                // other kind shows the raw min and max through FormatNumber.
                if ((int)kind == PackedDataReader.ReadInt32(13892))
                {
                    text = string.Format(PackedStringReader.ReadString(28580), MinAmount, MaxAmount, KindName(kind));
                }
                else
                {
                    text = string.Format(PackedStringReader.ReadString(28580), FormatNumber(minValue), FormatNumber(maxValue), KindName(kind));
                }
                if (label != null)
                {
                    // A label is used only when it is longer than the stored length threshold; a
                    // shorter label is ignored and the generated range text is returned.
                    if (label.Length > PackedDataReader.ReadInt32(13896))
                    {
                        if (showValuesWithLabel)
                        {
                            return string.Format(PackedStringReader.ReadString(28607), label, text);
                        }
                        return label;
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Converts a raw value to a whole amount, and the double-to-int cast truncates toward
        /// zero. Value 2.5 with kind First and scale 100 gives 250, while 2.999 with scale 1 gives
        /// 2. Fourth ignores scale and only truncates, and an unknown kind returns a stored
        /// fallback.
        /// </summary>
        public static int ComputeAmount(double value, ChoiceKind kind, long scale)
        {
            switch (kind)
            {
                case ChoiceKind.First:
                    return (int)(value * scale);
                case ChoiceKind.Second:
                    return (int)(value * PackedDataReader.ReadDouble(13900) * scale);
                case ChoiceKind.Third:
                    return (int)(value * PackedDataReader.ReadDouble(13908) * scale);
                case ChoiceKind.Fourth:
                    return (int)value;
                default:
                    return PackedDataReader.ReadInt32(13916);
            }
        }

        /// <summary>
        /// For First and Fourth this runs ComputeAmount backwards: ComputeRatio(250, First, 100)
        /// gives 2.5, and Fourth returns the value unchanged as a double. The division is done in
        /// double, so a zero scale gives infinity or NaN instead of throwing.
        /// </summary>
        public static double ComputeRatio(long value, ChoiceKind kind, long scale)
        {
            switch (kind)
            {
                case ChoiceKind.First:
                    return (double)((double)value / (double)scale);
                case ChoiceKind.Second:
                    return (double)((double)value / (PackedDataReader.ReadDouble(13920) * (double)scale));
                case ChoiceKind.Third:
                    return (double)((double)value / (PackedDataReader.ReadDouble(13928) * (double)scale));
                case ChoiceKind.Fourth:
                    return value;
                default:
                    return PackedDataReader.ReadDouble(13936);
            }
        }

        /// <summary>
        /// An unknown kind gets an empty name, so the format in DisplayText puts nothing in that
        /// slot.
        /// </summary>
        public static string KindName(ChoiceKind kind)
        {
            switch (kind)
            {
                case ChoiceKind.First:
                    return PackedStringReader.ReadString(28626);
                case ChoiceKind.Second:
                    return PackedStringReader.ReadString(20952);
                case ChoiceKind.Third:
                    return PackedStringReader.ReadString(20957);
                case ChoiceKind.Fourth:
                    return PackedStringReader.ReadString(28639);
                default:
                    return "";
            }
        }

        public static string FormatNumber(double value)
        {
            return string.Format(PackedStringReader.ReadString(22026), value);
        }

        /// <summary>
        /// Reads one fixed tier record: two doubles at offset and offset+8, then kind, quantity and
        /// the percent flag as ints at +16, +20 and +24. Each record therefore spans 28 bytes,
        /// which is the step between the offsets in BuildStandardTiers.
        /// </summary>
        private static PriceTier ReadTier(int offset, int labelId)
        {
            return new PriceTier(PackedDataReader.ReadDouble(offset), PackedDataReader.ReadDouble(offset + 8), (ChoiceKind)PackedDataReader.ReadInt32(offset + 16), PackedDataReader.ReadInt32(offset + 20), PackedDataReader.ReadInt32(offset + 24) != 0, PackedStringReader.ReadString(labelId));
        }

        public static ArrayList BuildStandardTiers()
        {
            ArrayList arrayList = new ArrayList();
            CodeLevel codeLevel = LicenseManager.GetLicenseStatus();
            // These are the default group flags; they are replaced when the license status equals
            // one of the compared levels, and the first matching branch wins.
            bool showFirstGroup = PackedDataReader.ReadInt32(13944) != 0;
            bool showSecondGroup = PackedDataReader.ReadInt32(13948) != 0;
            if ((int)codeLevel == PackedDataReader.ReadInt32(13952))
            {
                showFirstGroup = (PackedDataReader.ReadInt32(13956) != 0);
                showSecondGroup = (PackedDataReader.ReadInt32(13960) != 0);
            }
            else if ((int)codeLevel == PackedDataReader.ReadInt32(13964) || (int)codeLevel == PackedDataReader.ReadInt32(13968))
            {
                showFirstGroup = (PackedDataReader.ReadInt32(13972) != 0);
                showSecondGroup = (PackedDataReader.ReadInt32(13976) != 0);
            }
            // The add order is the display order. Seventeen tiers are always added, the first
            // group adds 13 more at three places, and the second group adds 3, so the list holds
            // 17, 20, 30 or 33 entries.
            arrayList.Add(ReadTier(13980, 28652));
            arrayList.Add(ReadTier(14008, 28681));
            arrayList.Add(ReadTier(14036, 28692));
            arrayList.Add(ReadTier(14064, 28703));
            arrayList.Add(ReadTier(14092, 28714));
            arrayList.Add(ReadTier(14120, 28725));
            arrayList.Add(ReadTier(14148, 28738));
            arrayList.Add(ReadTier(14176, 28751));
            arrayList.Add(ReadTier(14204, 28792));
            arrayList.Add(ReadTier(14232, 28831));
            if (showFirstGroup)
            {
                arrayList.Add(ReadTier(14260, 28846));
                arrayList.Add(ReadTier(14288, 28881));
                arrayList.Add(ReadTier(14316, 28896));
                arrayList.Add(ReadTier(14344, 28911));
                arrayList.Add(ReadTier(14372, 28964));
                arrayList.Add(ReadTier(14400, 28979));
                arrayList.Add(ReadTier(14428, 28994));
                arrayList.Add(ReadTier(14456, 29009));
                arrayList.Add(ReadTier(14484, 29024));
            }
            if (showSecondGroup)
            {
                arrayList.Add(ReadTier(14512, 29039));
            }
            arrayList.Add(ReadTier(14540, 29054));
            arrayList.Add(ReadTier(14568, 29095));
            arrayList.Add(ReadTier(14596, 29136));
            arrayList.Add(ReadTier(14624, 29155));
            arrayList.Add(ReadTier(14652, 29160));
            arrayList.Add(ReadTier(14680, 29165));
            if (showFirstGroup)
            {
                arrayList.Add(ReadTier(14708, 29170));
                arrayList.Add(ReadTier(14736, 29175));
            }
            if (showSecondGroup)
            {
                arrayList.Add(ReadTier(14764, 29180));
                arrayList.Add(ReadTier(14792, 29185));
            }
            arrayList.Add(ReadTier(14820, 29190));
            if (showFirstGroup)
            {
                arrayList.Add(ReadTier(14848, 29233));
                arrayList.Add(ReadTier(14876, 29276));
            }
            return arrayList;
        }

        /// <summary>
        /// Yields at most one tier, built from the two holder values only when both exceed their
        /// stored lower bounds; otherwise the list is empty.
        /// </summary>
        public static ArrayList BuildOverrideTiers()
        {
            ArrayList arrayList = new ArrayList();
            double overrideMin = InstanceHolder115.GetValue();
            double overrideMax = StaticHolder110.GetValue();
            if (overrideMin > PackedDataReader.ReadDouble(14904))
            {
                if (overrideMax > PackedDataReader.ReadDouble(14912))
                {
                    PriceTier item = new PriceTier(overrideMin, overrideMax, (ChoiceKind)PackedDataReader.ReadInt32(14920), PackedDataReader.ReadInt32(14924), PackedDataReader.ReadInt32(14928) != 0, PackedStringReader.ReadString(29319));
                    arrayList.Add(item);
                }
            }
            return arrayList;
        }

        public static ArrayList LoadCustomTiers()
        {
            ArrayList arrayList = new ArrayList();
            // Each stored entry must be a Dictionary<object, object>, or the cast throws
            // InvalidCastException. A missing min or max key throws KeyNotFoundException, while
            // the other keys are optional and fall back to stored defaults.
            ArrayList storedTiers = EncryptedSettingsStore.GetList(PackedStringReader.ReadString(2584));
            if (storedTiers != null)
            {
                // Both the start index and the step come from stored data rather than being fixed
                // at 0 and 1.
                for (int i = PackedDataReader.ReadInt32(14932); i < storedTiers.Count; i += PackedDataReader.ReadInt32(14952))
                {
                    Dictionary<object, object> storedTier = (Dictionary<object, object>)storedTiers[i];
                    double minValue = (double)storedTier[PackedStringReader.ReadString(29382)];
                    double maxValue = (double)storedTier[PackedStringReader.ReadString(29393)];
                    long quantity = PackedDataReader.ReadInt32(14936);
                    if (storedTier.ContainsKey(PackedStringReader.ReadString(29406)))
                    {
                        // The quantity entry is unboxed directly as long, so the stored object
                        // must be a boxed long.
                        quantity = (long)storedTier[PackedStringReader.ReadString(29406)];
                    }
                    string label = "";
                    if (storedTier.ContainsKey(PackedStringReader.ReadString(29427)))
                    {
                        label = (string)storedTier[PackedStringReader.ReadString(29427)];
                    }
                    ChoiceKind choiceKind = (ChoiceKind)PackedDataReader.ReadInt32(14940);
                    if (storedTier.ContainsKey(PackedStringReader.ReadString(29436)))
                    {
                        // The kind is unboxed as long before it is narrowed to int, so the stored
                        // object must be a boxed long.
                        choiceKind = (ChoiceKind)((int)(long)storedTier[PackedStringReader.ReadString(29436)]);
                    }
                    bool percent = PackedDataReader.ReadInt32(14944) != 0;
                    if (storedTier.ContainsKey(PackedStringReader.ReadString(29445)))
                    {
                        percent = (bool)storedTier[PackedStringReader.ReadString(29445)];
                    }
                    PriceTier priceTier = new PriceTier(minValue, maxValue, choiceKind, quantity, percent, label);
                    // Tiers read from settings take their label-display flag from a separate
                    // stored value, replacing the one the constructor read.
                    priceTier.showValuesWithLabel = PackedDataReader.ReadInt32(14948) != 0;
                    arrayList.Add(priceTier);
                }
            }
            return arrayList;
        }

        /// <summary>
        /// Builds a fresh list on every call, in this order: standard, stored custom, override,
        /// then one trailing catch-all tier with a null label.
        /// </summary>
        public static ArrayList BuildAllTiers()
        {
            ArrayList arrayList = new ArrayList();
            arrayList.AddRange(BuildStandardTiers());
            arrayList.AddRange(LoadCustomTiers());
            arrayList.AddRange(BuildOverrideTiers());
            PriceTier customTier = new PriceTier(PackedDataReader.ReadDouble(14956), PackedDataReader.ReadDouble(14964), (ChoiceKind)PackedDataReader.ReadInt32(14972), PackedDataReader.ReadInt32(14976), PackedDataReader.ReadInt32(14980) != 0, null)
            {
                isCustom = (PackedDataReader.ReadInt32(14984) != 0)
            };
            arrayList.Add(customTier);
            return arrayList;
        }

        public static void AddCustomTierIfMissing(PriceTier tier)
        {
            // Starts from a stored default and is set to a second stored value whenever a match is
            // found; the loop keeps running after a match.
            bool alreadyStored = PackedDataReader.ReadInt32(14988) != 0;
            ArrayList arrayList = BuildAllTiers();
            IEnumerator enumerator = arrayList.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    PriceTier priceTier = (PriceTier)enumerator.Current;
                    // Two tiers match when their whole amounts are equal in either order and their
                    // quantities are equal. A tier with amounts 100 and 500 matches one with 500
                    // and 100 at the same quantity, even when their kinds or raw values differ.
                    bool sameOrder = priceTier.MinAmount == tier.MinAmount && priceTier.MaxAmount == tier.MaxAmount;
                    bool swapped = priceTier.MinAmount == tier.MaxAmount && priceTier.MaxAmount == tier.MinAmount;
                    if ((sameOrder || swapped) && priceTier.quantity == tier.quantity)
                    {
                        alreadyStored = (PackedDataReader.ReadInt32(14992) != 0);
                    }
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, which is what
                // foreach does.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            if (!alreadyStored)
            {
                // Reads, extends and writes back the whole list under the key LoadCustomTiers
                // uses, so the new tier appears in the next BuildAllTiers result.
                ArrayList storedTiers = EncryptedSettingsStore.GetList(PackedStringReader.ReadString(2584));
                if (storedTiers == null)
                {
                    storedTiers = new ArrayList();
                }
                Dictionary<object, object> value = tier.ToDictionary();
                storedTiers.Add(value);
                EncryptedSettingsStore.SetList(PackedStringReader.ReadString(2584), storedTiers);
            }
        }

        /// <summary>
        /// Writes the keys that LoadCustomTiers reads back. The label is written only when it is
        /// non-null and longer than a stored threshold, so a short label is read back as the empty
        /// string.
        /// </summary>
        private Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> dictionary = new Dictionary<object, object>();
            dictionary[PackedStringReader.ReadString(29382)] = minValue;
            dictionary[PackedStringReader.ReadString(29393)] = maxValue;
            dictionary[PackedStringReader.ReadString(29406)] = quantity;
            dictionary[PackedStringReader.ReadString(29445)] = isPercent;
            // The kind is stored as a boxed int.
            dictionary[PackedStringReader.ReadString(29436)] = (int)kind;
            if (label != null)
            {
                if (label.Length > PackedDataReader.ReadInt32(14996))
                {
                    dictionary[PackedStringReader.ReadString(29427)] = label;
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returns a stored value chosen by license status; three levels are checked in order, and
        /// any other status gets the last stored value.
        /// </summary>
        public static long GetDurationFactor()
        {
            CodeLevel level = LicenseManager.GetLicenseStatus();
            if ((int)level == PackedDataReader.ReadInt32(15000))
            {
                return PackedDataReader.ReadInt32(15004);
            }
            if ((int)level == PackedDataReader.ReadInt32(15008))
            {
                return PackedDataReader.ReadInt32(15012);
            }
            if ((int)level == PackedDataReader.ReadInt32(15016))
            {
                return PackedDataReader.ReadInt32(15020);
            }
            return PackedDataReader.ReadInt32(15024);
        }

        /// <summary>
        /// Returns an int read from stored data, not a bool: one value when the license status
        /// equals any of three stored levels, another otherwise.
        /// </summary>
        public static int IsBasicPhase()
        {
            CodeLevel level = LicenseManager.GetLicenseStatus();
            if ((int)level == PackedDataReader.ReadInt32(15028) || (int)level == PackedDataReader.ReadInt32(15032) || (int)level == PackedDataReader.ReadInt32(15036))
            {
                return PackedDataReader.ReadInt32(15040);
            }
            return PackedDataReader.ReadInt32(15044);
        }

        /// <summary>
        /// Has the same shape as IsBasicPhase, but compares against its own three levels and
        /// returns its own results.
        /// </summary>
        public static int IsExtendedPhase()
        {
            CodeLevel level = LicenseManager.GetLicenseStatus();
            if ((int)level == PackedDataReader.ReadInt32(15048) || (int)level == PackedDataReader.ReadInt32(15052) || (int)level == PackedDataReader.ReadInt32(15056))
            {
                return PackedDataReader.ReadInt32(15060);
            }
            return PackedDataReader.ReadInt32(15064);
        }
    }
}
