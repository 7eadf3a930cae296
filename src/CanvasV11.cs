/*
 * Rewrites every stored canvas document in place. All rows of Canvas_Document with non-blank
 * content are read into memory first, then each is parsed, adjusted element by element, given a
 * fresh hash and written back by its id. Image button URLs lose a leading /resources prefix, and
 * form field label colors equal to #000000 are cleared. InitSystemSetting is called on the DAL
 * before any database work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProspectDirector.Core.Canvas;
using ProspectDirector.Core.Canvas.Forms;
using Jade.Logging;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace ProspectDirector.Tools.PDDBX
{
    using Attributes = ProspectDirector.Core.Canvas.Attributes;
    using ProspectDirector.Core.Canvas.Common;

    internal sealed class CanvasV11 : IDbxAction
    {
        private static readonly ILog Log = LogManager.GetLogger<CanvasV11>();
        private static readonly XNamespace XSI = "http://www.w3.org/2001/XMLSchema-instance";

        public CanvasV11()
        {
        }
        
        /// <summary>
        /// Documents are saved one at a time as each upgrade finishes, so a failure part way
        /// through leaves earlier documents already written and later ones untouched.
        /// </summary>
        internal void Execute(DAL dal, String name)
        {
            dal.InitSystemSetting();

            var docs = LoadDocuments(dal);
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
                    // On a failed upgrade, the document text is dumped to two files in the working
                    // directory, named after the hyphenated document id, before the exception is
                    // rethrown, which ends the whole run.
                    File.WriteAllText(String.Format("!{0:D}-new.xml", id), content);
                    File.WriteAllText(String.Format("!{0:D}-old.xml", id), doc.Value);
                    throw;
                }
                SaveDocument(dal, id, content);
            }
        }

        void IDbxAction.Execute(DAL dal, String name)
        {
            Execute(dal, name);
        }

        /// <summary>
        /// The whole table is buffered before any update, so this reader's connection is closed
        /// before SaveDocument opens its own connection for each row.
        /// </summary>
        private Dictionary<Guid, String> LoadDocuments(DAL dal)
        {
            // XCData only carries the verbatim SQL text, and Trim strips the surrounding line
            // breaks.
            var sql = new XCData(@"
SELECT [DocumentID], [Content]
FROM [dbo].[Canvas_Document];
").Value.Trim();

            var dict = new Dictionary<Guid, String>();
            using (var conn = dal.CreateConnection())
            {
                conn.Open();
                using (var cmd = dal.CreateCommand(conn, sql))
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var id = rdr.GetGuid(0);
                        var content = rdr.GetString(1);
                        // Rows with blank content are skipped, so they are never parsed or
                        // rewritten.
                        if (!String.IsNullOrWhiteSpace(content))
                        {
                            dict.Add(id, content);
                        }
                    }
                }
                conn.Close();
            }

            return dict;
        }

        private void SaveDocument(DAL dal, Guid id, String content)
        {
            var sql = new XCData(@"
UPDATE [dbo].[Canvas_Document]
SET [Content] = @content
WHERE [DocumentID] = @id;
").Value.Trim();

            using (var conn = dal.CreateConnection())
            {
                conn.Open();
                dal.ExecuteNonQuery(conn, sql, new SqlParameter("@id", id), new SqlParameter("@content", content));
                conn.Close();
            }
        }

        /// <summary>
        /// Elements are changed in place on the parsed object, and the hash is recomputed for every
        /// document, whether or not anything changed.
        /// </summary>
        private String UpgradeDocument(String xml)
        {
            var content = DocumentContent.FromXML(xml);
            foreach (var element in content.Elements)
            {
                UpgradeElement(element);
            }
            content.UpdateHash();

            return DocumentContent.ToXML(content);
        }

        private void UpgradeElement(Element e)
        {
            if (e is ImageButtonElement)
            {
                UpgradeURL((ImageButtonElement)e);
            }
            if (e is FormField)
            {
                UpgradeColor(e, "LabelColor", "#000000");
            }
        }

        /// <summary>
        /// The prefix check ignores case and matches the raw characters, so /Resources/img/a.png
        /// becomes /img/a.png and /resourcesX/a.png becomes X/a.png.
        /// </summary>
        private void UpgradeURL(ImageButtonElement e)
        {
            if (!String.IsNullOrWhiteSpace(e.ImageURL) && e.ImageURL.StartsWith("/resources", StringComparison.OrdinalIgnoreCase))
            {
                e.ImageURL = e.ImageURL.Substring("/resources".Length);
            }
        }

        private void UpgradeColor(Element element, String name, String def)
        {
            UpgradeColor(element.Attributes, name, def, null);
        }

        /// <summary>
        /// An attribute equal to the default, ignoring case, is replaced by var, or set to null
        /// when var is blank. The two-argument overload always passes null, so #000000 label colors
        /// become null, while absent or other values are left as they are.
        /// </summary>
        private void UpgradeColor(Attributes attrs, String name, String def, String var)
        {
            String color;
            if (attrs.TryGetValue(name, out color) && String.Equals(color, def, StringComparison.OrdinalIgnoreCase))
            {
                if (String.IsNullOrWhiteSpace(var))
                {
                    attrs[name] = null;
                }
                else
                {
                    attrs[name] = var;
                }
            }
        }
    }
}
