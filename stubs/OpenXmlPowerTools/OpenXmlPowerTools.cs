// Replacement for OpenXmlPowerTools, which no registry serves here: the members WordHandler calls
// (GetXDocument, W.p, W.t, ListItemRetriever.RetrieveListItem), over the served DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace OpenXmlPowerTools
{
    public static class W
    {
        public static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        public static readonly XName p = w + "p";
        public static readonly XName t = w + "t";
    }

    public static class PtOpenXmlExtensions
    {
        private static readonly ConditionalWeakTable<OpenXmlPart, XDocument> Documents = new ConditionalWeakTable<OpenXmlPart, XDocument>();

        public static XDocument GetXDocument(this OpenXmlPart part)
        {
            return Documents.GetValue(part, p =>
            {
                using (var stream = p.GetStream(FileMode.Open, FileAccess.Read))
                {
                    // An empty part stream makes XDocument.Load throw in this stub, whereas
                    // OpenXmlPowerTools returns a new empty XDocument for an empty part.
                    return XDocument.Load(stream);
                }
            });
        }
    }

    public static class ListItemRetriever
    {
        private static readonly ConditionalWeakTable<WordprocessingDocument, Dictionary<XElement, string>> Labels =
            new ConditionalWeakTable<WordprocessingDocument, Dictionary<XElement, string>>();

        /// <summary>The text of the list number of a paragraph ("1.", "A."), null when it is no list item.</summary>
        public static string RetrieveListItem(WordprocessingDocument document, XElement paragraph)
        {
            string label;
            return Labels.GetValue(document, Number).TryGetValue(paragraph, out label) ? label : null;
        }

        private static Dictionary<XElement, string> Number(WordprocessingDocument document)
        {
            var w = W.w;
            var labels = new Dictionary<XElement, string>();
            var numberingPart = document.MainDocumentPart.NumberingDefinitionsPart;
            if (numberingPart == null)
            {
                return labels;
            }
            var numbering = numberingPart.GetXDocument().Root;
            var abstracts = numbering.Elements(w + "abstractNum").ToDictionary(a => (string)a.Attribute(w + "abstractNumId"));
            var nums = numbering.Elements(w + "num").ToDictionary(n => (string)n.Attribute(w + "numId"),
                n => (string)n.Element(w + "abstractNumId")?.Attribute(w + "val"));
            var counters = new Dictionary<string, int[]>();

            foreach (var paragraph in document.MainDocumentPart.GetXDocument().Descendants(W.p))
            {
                // Numbering is read only from the paragraph's own pPr/numPr, so a paragraph
                // numbered through its style gets no label. OpenXmlPowerTools also follows style
                // numbering and level overrides.
                var numPr = paragraph.Element(w + "pPr")?.Element(w + "numPr");
                string numId = (string)numPr?.Element(w + "numId")?.Attribute(w + "val");
                string abstractId;
                XElement abstractNum;
                if (numId == null || !nums.TryGetValue(numId, out abstractId) || abstractId == null || !abstracts.TryGetValue(abstractId, out abstractNum))
                {
                    continue;
                }
                int ilvl = (int?)numPr.Element(w + "ilvl")?.Attribute(w + "val") ?? 0;
                var levels = abstractNum.Elements(w + "lvl").ToDictionary(l => (int)l.Attribute(w + "ilvl"));
                int[] counter;
                if (!counters.TryGetValue(abstractId, out counter))
                {
                    counter = Enumerable.Repeat(-1, 9).ToArray();
                    counters[abstractId] = counter;
                }
                counter[ilvl] = counter[ilvl] < 0 ? Start(levels, ilvl) : counter[ilvl] + 1;
                for (int i = ilvl + 1; i < counter.Length; i++)
                {
                    counter[i] = -1;
                }

                XElement level;
                if (!levels.TryGetValue(ilvl, out level))
                {
                    continue;
                }
                string text = (string)level.Element(w + "lvlText")?.Attribute(w + "val") ?? "";
                for (int i = 0; i <= ilvl; i++)
                {
                    XElement format;
                    levels.TryGetValue(i, out format);
                    int value = counter[i] < 0 ? Start(levels, i) : counter[i];
                    text = text.Replace("%" + (i + 1), Format(value, (string)format?.Element(w + "numFmt")?.Attribute(w + "val")));
                }
                labels[paragraph] = text;
            }
            return labels;
        }

        private static int Start(Dictionary<int, XElement> levels, int ilvl)
        {
            XElement level;
            return levels.TryGetValue(ilvl, out level) ? (int?)level.Element(W.w + "start")?.Attribute(W.w + "val") ?? 1 : 1;
        }

        /// <summary>
        /// Only letter and roman formats are handled, and every other numFmt, such as ordinal or
        /// decimalZero, falls back to plain digits. OpenXmlPowerTools renders many more formats.
        /// </summary>
        private static string Format(int value, string numFmt)
        {
            switch (numFmt)
            {
                case "upperLetter": return Letter(value).ToUpper();
                case "lowerLetter": return Letter(value);
                case "upperRoman": return Roman(value);
                case "lowerRoman": return Roman(value).ToLower();
                default: return value.ToString();
            }
        }

        private static string Letter(int value)
        {
            char letter = (char)('a' + (value - 1) % 26);
            return new string(letter, (value - 1) / 26 + 1);
        }

        private static string Roman(int value)
        {
            var numerals = new[] { Tuple.Create(1000, "M"), Tuple.Create(900, "CM"), Tuple.Create(500, "D"), Tuple.Create(400, "CD"),
                Tuple.Create(100, "C"), Tuple.Create(90, "XC"), Tuple.Create(50, "L"), Tuple.Create(40, "XL"),
                Tuple.Create(10, "X"), Tuple.Create(9, "IX"), Tuple.Create(5, "V"), Tuple.Create(4, "IV"), Tuple.Create(1, "I") };
            string result = "";
            foreach (var numeral in numerals)
            {
                while (value >= numeral.Item1)
                {
                    result += numeral.Item2;
                    value -= numeral.Item1;
                }
            }
            return result;
        }
    }
}
