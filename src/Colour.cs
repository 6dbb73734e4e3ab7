/*
 * Describes a colour legend for one ColourType: a named list of ColourItem bands, each pairing a
 * value range with a fill colour. The constructor fills in an empty item list and the enum's own
 * name when none are given, and isNode splits the types into node and link colourings.
 * GetColourItems is the static helper that cuts a value interval into equal bands and shades them
 * from one colour to another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Hydro.CommonBase;
namespace Hydro.MapView
{
    [Serializable]
    public class Colour
    {
        /// <summary>
        /// A null list becomes a new empty one and a null name becomes type.ToString(), so Items
        /// and Name are never null right after construction.
        /// </summary>
        public Colour(
            ColourType type = ColourType.节点自由压力,
            List<ColourItem> value = null,
            string name = null)
        {
            Name = name;
            Type = type;
            Items = value;

            if (Items == null)
            {
                Items = new List<ColourItem>();
            }
            if (Name == null)
            {
                Name = type.ToString();
            }
        }
        public override string ToString()
        {
            return Name;
        }

        public static List<ColourItem> GetColourItems(float minValue,float maxValue,int ColourNum,Color color0,Color color1)
        {
            
            List<ColourItem> items = new List<ColourItem>();
            for (int i = 0; i < ColourNum; i++)
            {
                // Band i covers min + i·w to min + (i+1)·w with w = (max − min) / ColourNum; for
                // 0, 50 and 5 bands that gives 0–10, 10–20 up to 40–50. A ColourNum of zero or
                // less returns an empty list.
                var range = new DRange((float)(minValue + i * (maxValue - minValue) / ColourNum), (float)(minValue + (i + 1) * (maxValue - minValue) / ColourNum));
                var colorbg = Color.Empty;
                if (i == 0)
                {
                    colorbg = color0;
                }
                else if (i == ColourNum-1)
                {
                    colorbg = color1;
                }
                else
                {
                    // Inner bands step each channel by (end − start) / (ColourNum − 1) in integer
                    // division, which truncates toward zero; from red to blue over 5 bands the
                    // step is −255/4 = −63 for red and 63 for blue, so band 1 gets (192, 0, 63) at
                    // full alpha. The first and last bands take color0 and color1 exactly, and a
                    // single band gets color0.
                    colorbg = Color.FromArgb(color0.R + (((color1.R - color0.R) / (ColourNum-1)) * i), color0.G + (((color1.G - color0.G) / (ColourNum - 1)) * i), color0.B + (((color1.B - color0.B) / (ColourNum - 1)) * i));
                }
                var item = new ColourItem(range, colorbg);
                items.Add(item);
            }
            return items;
            
        }
        public bool isNode
        {
            get {
                // Only the free pressure, absolute pressure and demand types count as node
                // colourings; every other type is a link colouring.
                if (this.Type == ColourType.节点自由压力 || this.Type == ColourType.节点绝对压力 || this.Type == ColourType.节点需水量)
                {
                    return true;
                }
                return  false;
            }
        }
        /// <summary>
        /// Equals the number of types isNode accepts.
        /// </summary>
        public static  int NodeTypeCount = 3;
        public string Name { get; set; }
        public float maxNum = 50f;
        public float minNum = 0f;
        public int ColourCount = 5;
        public Color color0 = Color.Red;
        public Color color1 = Color.Blue;
        public ColourType Type { get; set; }
        public List<ColourItem> Items { get; set; }
        public bool isChoosed { get; set; }


    }

    [Serializable]
    public class ColourItem
    {
        public DRange DRange { get; set; } = new DRange();
        public Color value;
        public ColourItem(DRange dRange,Color value)
        {
            DRange = dRange;
            this.value = value;
        }
        public ColourItem()
        {

        }
        public ColourItem(ColourItem item)
        {
            DRange = item.DRange;
            value = item.value;
        }
        public override string ToString()
        {
            return DRange.ToString();
        }
    }
}
