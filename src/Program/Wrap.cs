/*
 * Loads a wrap layout from an XML file and turns each area's measurements into pixel rectangles at
 * a given DPI. The constructor streams the file: attributes of a wrap element fill Id, Name and
 * Size, and each area element's four attributes go through AddArea, which scales them by Dpi and
 * stores a PlateArea. Any read or parse failure is caught and leaves Created false, with areas
 * added before the failure still kept.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace CRystalViewNetCOM.Program
{
    //**********************************************
    // Wrap 정보 정의
    //**********************************************
    class Wrap
    {
        public const float Ear = 0.6125f;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public int Dpi { get; set; }
        public bool Created { get; set; }
        private List<PlateArea> areas;

        public Wrap(string wrapXmlFile, int dpi)
        {
            // Dpi must be set before reading, because AddArea scales every area with it.
            Dpi = dpi;
            Created = true;
            areas = new List<PlateArea>();
            try
            {
                using (XmlReader reader = XmlReader.Create(wrapXmlFile))
                while (reader.Read())
                {
                    // A later wrap element overwrites Id, Name and Size.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "wrap" && reader.HasAttributes)
                    {
                        Id = reader.GetAttribute("id");
                        Name = reader.GetAttribute("name");
                        Size = reader.GetAttribute("size");
                    }
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "area" && reader.HasAttributes)
                    {
                        string strTop, strRight, strWidth, strHeight;
                        strTop = reader.GetAttribute("offsetfromtop");
                        strRight = reader.GetAttribute("offsetfromright");
                        strWidth = reader.GetAttribute("width");
                        strHeight = reader.GetAttribute("height");
                        // float.Parse uses the current culture. A missing attribute gives null,
                        // which throws and lands in the catch below.
                        AddArea(float.Parse(strTop), float.Parse(strRight), float.Parse(strWidth), float.Parse(strHeight));
                    }
                }
            }
            //Read error
            catch(Exception ex)
            {
                CRystalViewNetCOM.lf.WriteLineDT(ex.Message);
                Created = false;
            }
        }
        public void AddArea(float top, float right, float width, float height)
        {
            // Truncates, then rounds odd sizes up to even. For example, 2.5 at 150 gives 375,
            // which becomes 376.
            int areaWidth = (int)(width * Dpi);
            if (areaWidth % 2 != 0)
                areaWidth++;
            int areaHeight = (int)(height * Dpi);
            if (areaHeight % 2 != 0)
                areaHeight++;

            // Ear is subtracted before scaling. For example, a top of 1.0 at 300 gives 0.3875*300
            // = 116.25, which truncates to 116. A top below Ear gives a negative Top. Right is not
            // made even.
            PlateArea area = new PlateArea((int)((top - Ear) * Dpi),
                                          (int)(right * Dpi),
                                          areaWidth, areaHeight);
            areas.Add(area);
        }
        public int AreaCount()
        {
            return areas.Count;
        }
        public PlateArea GetArea(int i)
        {
            // The List indexer throws ArgumentOutOfRangeException outside 0 to AreaCount()-1.
            return areas[i];
        }

        //Input area data type
        public class PlateArea
        {
            public int Top { get; set; }
            public int Right { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public PlateArea(int top, int right, int width, int height)
            {
                Top = top;
                Right = right;
                Width = width;
                Height = height;
            }
        }
    }
}
