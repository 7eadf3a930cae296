/*
 * Gives the upgrade steps a shared way to read and write canvas documents in
 * [dbo].[Canvas_Document]. The program calls a step through IDbxAction.Execute, which forwards to
 * the step's protected Execute. Each helper opens and closes its own connection, so the loaded
 * dictionary is complete before a step saves from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace ProspectDirector.Tools.PDDBX
{
    /// <summary>
    /// Base of the canvas upgrade steps: loads and saves the documents of [dbo].[Canvas_Document].
    /// </summary>
    internal abstract class CanvasAction : IDbxAction
    {
        protected abstract void Execute(DAL dal, String name);

        void IDbxAction.Execute(DAL dal, String name)
        {
            Execute(dal, name);
        }

        /// <summary>
        /// Loads every document with content, or only the one with the given id.
        /// </summary>
        protected Dictionary<Guid, String> LoadDocuments(DAL dal, Guid? documentID)
        {
            // XCData.Value gives the verbatim SQL text, and Trim drops its surrounding newlines.
            var sql = new XCData(@"
SELECT [DocumentID], [Content]
FROM [dbo].[Canvas_Document]
WHERE @id IS NULL OR [DocumentID] = @id;
").Value.Trim();

            var dict = new Dictionary<Guid, String>();
            using (var conn = dal.CreateConnection())
            {
                conn.Open();
                // A null id is sent as DBNull, so @id IS NULL holds and every row matches.
                using (var cmd = dal.CreateCommand(conn, sql, new SqlParameter("@id", (Object)documentID ?? DBNull.Value)))
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var content = rdr.GetString(1);
                        // Blank or whitespace-only content is left out of the result; a test
                        // checks that a single-space row stays unchanged.
                        if (!String.IsNullOrWhiteSpace(content))
                        {
                            dict.Add(rdr.GetGuid(0), content);
                        }
                    }
                }
                conn.Close();
            }

            return dict;
        }

        protected void SaveDocument(DAL dal, Guid id, String content)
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
    }
}
