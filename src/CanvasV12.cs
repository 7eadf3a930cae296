/*
 * Makes another pass over the stored canvas documents. For each document, MarkupElement and
 * TextElement border widths gain a px unit, and TextElement side paddings are folded into a single
 * Padding attribute. The hash is recomputed only when some element reports a change. The document
 * is written back only when its serialized text differs from what was loaded. Loading and saving
 * are reached through the CanvasAction base class.
 */
using System;
using System.IO;
using ProspectDirector.Core.Canvas;
using Jade.Logging;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace ProspectDirector.Tools.PDDBX
{
    using Attributes = ProspectDirector.Core.Canvas.Attributes;

    internal sealed class CanvasV12 : CanvasAction
    {
        public CanvasV12()
        {
        }

        /// <summary>
        /// A failed upgrade dumps the text to files named after the id and rethrows. Documents
        /// whose text comes back identical are not written, which keeps the number of updates down
        /// when the pass is rerun.
        /// </summary>
        protected override void Execute(DAL dal, String name)
        {
            dal.InitSystemSetting();

            var docs = LoadDocuments(dal, null);
            foreach (var doc in docs)
            {
                var id = doc.Key;
                var content = doc.Value;
                try
                {
                    content = UpgradeDocument(content);
                }
                catch (Exception)
                {
                    File.WriteAllText(String.Format("!{0:D}-new.xml", id), content);
                    File.WriteAllText(String.Format("!{0:D}-old.xml", id), doc.Value);
                    throw;
                }

                // This is an exact ordinal comparison, so any difference in serialization counts
                // as a change, even when no element was upgraded.
                if (!String.Equals(content, doc.Value))
                {
                    SaveDocument(dal, id, content);
                }
            }
        }

        private String UpgradeDocument(String xml)
        {
            var content = DocumentContent.FromXML(xml);
            Boolean upgraded = false;
            foreach (var element in content.Elements)
            {
                if (UpgradeElement(element))
                    upgraded = true;
            }
            if (upgraded)
                content.UpdateHash();

            return DocumentContent.ToXML(content);
        }

        private Boolean UpgradeElement(Element e)
        {
            // Matching is on the exact runtime type name, so a subclass of either type falls
            // through to the default case and is left alone.
            switch (e.GetType().Name)
            {
                case "MarkupElement":
                    return UpgradeBorderWidth(e);

                case "TextElement":
                    return UpgradeTextElement(e);

                default:
                    return false;
            }
        }

        private Boolean UpgradeTextElement(Element e)
        {
            var upgraded = false;
            if (UpgradeBorderWidth(e))
                upgraded = true;
            if (UpgradePadding(e))
                upgraded = true;

            return upgraded;
        }

        /// <summary>
        /// A trimmed integer other than zero gains a px suffix, so " 3 " becomes "3px". Zero,
        /// non-numeric values and values that already carry a unit, such as "3px", fail the check
        /// and are left unchanged, so a second run adds no further suffix.
        /// </summary>
        private Boolean UpgradeBorderWidth(Element element)
        {
            string value = null;
            if (element.Attributes.TryGetValue("BorderWidth", out value) && !String.IsNullOrWhiteSpace(value))
            {
                value = value.Trim();
                Int32 width;
                if (Int32.TryParse(value, out width) && width != 0)
                {
                    element.Attributes["BorderWidth"] = value + "px";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever Padding was absent, even when all four sides are missing, so every
        /// such TextElement triggers a hash update. The old PaddingTop, PaddingRight, PaddingBottom
        /// and PaddingLeft attributes are left in place.
        /// </summary>
        private Boolean UpgradePadding(Element element)
        {
            if (element.Attributes.ContainsKey("Padding"))
            {
                // dont need to do anything-- new padding already set
                return false;
            }

            string t, r, b, l;
            element.Attributes.TryGetValue("PaddingTop", out t);
            element.Attributes.TryGetValue("PaddingRight", out r);
            element.Attributes.TryGetValue("PaddingBottom", out b);
            element.Attributes.TryGetValue("PaddingLeft", out l);

            String newValue;
            // Comparisons are ordinal and exact. Four null sides or four "0" sides give "0", and
            // four "5" sides give "5px", but "5" and "05" count as different sides.
            if (String.Equals(t, r) &&
                String.Equals(t, b) &&
                String.Equals(t, l))
            {
                // all sides are the same
                if (t == null || String.Equals(t, "0"))
                {
                    newValue = "0";
                }
                else
                {
                    newValue = t + "px";
                }
            }
            else
            {
                // Otherwise the sides are written in top, right, bottom, left order, with "0" or an
                // absent side written as a unitless "0", e.g. 5, 0, 5, 10 gives "5px 0 5px 10px".
                if (t == null || String.Equals(t, "0"))
                {
                    newValue = "0";
                }
                else
                {
                    newValue = t + "px";
                }

                if (r == null || String.Equals(r, "0"))
                {
                    newValue += " 0";
                }
                else
                {
                    newValue += " " + r + "px";
                }

                if (b == null || String.Equals(b, "0"))
                {
                    newValue += " 0";
                }
                else
                {
                    newValue += " " + b + "px";
                }

                if (l == null || String.Equals(l, "0"))
                {
                    newValue += " 0";
                }
                else
                {
                    newValue += " " + l + "px";
                }
            }

            // This overwrites nothing, because the early return above guarantees Padding was
            // absent.
            element.Attributes["Padding"] = newValue;
            return true;
        }
    }
}
