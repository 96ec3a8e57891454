/*
 * Holds ratios keyed by frequency text and then by switch position, and moves them to and from
 * HelmholtzRatios.xml in the working directory. On disk the data is a flat list of HelmholtzRatio
 * items. Save flattens the nested dictionary into that list, and LoadFromStream rebuilds the
 * dictionary item by item. getRatio reads the stored values and falls back to 1 when a frequency
 * or switch is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LocatorsI2;

namespace CalbeRel.Locators.I2
{
    /// <summary>
    /// The Helmholtz matching constants.
    /// </summary>
    [Serializable]
    public class HelmholtzRatios
    {
        /// <summary>Switch ratios index by frequency.</summary>
        public Dictionary<string, Dictionary<int, float>> Ratios { get; set; }

        /// <summary>Load.</summary>
        public static bool Load(ref HelmholtzRatios obj)
        {
            string path = AppDomain.CurrentDomain.FriendlyName;
            {
                int x = path.IndexOf('.');
                if (x > 0)
                {
                    path = path.Substring(0, x);
                }
                string targetFile = "HelmholtzRatios.xml";

                // A missing file returns false and leaves obj untouched.
                if (System.IO.File.Exists(targetFile) == false)
                {
                    return false;
                }

                System.IO.Stream iFile = new System.IO.FileStream(targetFile, System.IO.FileMode.Open);
                bool result = LoadFromStream(ref obj, iFile);

                iFile.Close();
                return result;
            }
        }

        /// <summary>LoadFromStream.</summary>
        public static bool LoadFromStream(ref HelmholtzRatios obj, System.IO.Stream stream)
        {
            try
            {
                XmlSerializer reader = new XmlSerializer(typeof(List<HelmholtzRatio>));
                List<HelmholtzRatio> list = reader.Deserialize(stream) as List<HelmholtzRatio>;

                // Items merge into whatever obj.Ratios already holds. A repeated frequency and
                // switch pair overwrites the earlier ratio, so the last one read wins.
                foreach (HelmholtzRatio item in list)
                {
                    if (!obj.Ratios.ContainsKey(item.Frequency))
                    {
                        obj.Ratios[item.Frequency] = new Dictionary<int, float>();
                    }
                    obj.Ratios[item.Frequency][item.SwitchPosition] = item.Ratio;
                }
            }
            catch
            {
                // A failed deserialization, or a null list from the cast, returns false. Any items
                // added before the failure stay in obj.Ratios.
                return false;
            }
            return true;
        }

        /// <summary>Save.</summary>
        public static bool Save(ref HelmholtzRatios obj)
        {
            // Each frequency and switch pair becomes one item, so {"A": {1: 0.98, 2: 1.02}}
            // becomes two items.
            List<HelmholtzRatio> list = new List<HelmholtzRatio>();
            foreach (string k in obj.Ratios.Keys)
            {
                foreach (int c in obj.Ratios[k].Keys)
                {
                    list.Add(new HelmholtzRatio(k, c, obj.Ratios[k][c]));
                }
            }

            string path = AppDomain.CurrentDomain.FriendlyName;
            {
                int x = path.IndexOf('.');
                if (x > 0)
                {
                    path = path.Substring(0, x);
                }
                string targetFile = "HelmholtzRatios.xml";

                System.IO.Stream iFile = new System.IO.FileStream(targetFile, System.IO.FileMode.Create);
                bool result = SaveToStream(ref list, iFile);
                iFile.Flush();
                iFile.Close();
                return result;
            }
        }

        /// <summary>SaveToStream.</summary>
        public static bool SaveToStream(ref List<HelmholtzRatio> obj, System.IO.Stream writer)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<HelmholtzRatio>));
                serializer.Serialize(writer, obj);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>getter.</summary>
        public double getRatio(string frequency, int helmholtzSwitch)
        {
            // A frequency or switch that is not stored yields 1. For example, getRatio("A", 9)
            // returns 1 when only switches 1 and 2 are stored.
            double ratio = 1;
            if (Ratios.ContainsKey(frequency)
                && Ratios[frequency].ContainsKey(helmholtzSwitch))
            {
                ratio = Ratios[frequency][helmholtzSwitch];
            }
            return ratio;
        }

        /// <summary>trivial constructor.</summary>
        public HelmholtzRatios()
        {
            // LoadFromStream writes into Ratios without creating it, so the dictionary has to
            // exist before that call.
            Ratios = new Dictionary<string, Dictionary<int, float>>();
        }
    }
}
