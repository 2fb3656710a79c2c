using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using WinOfflineReader.Managers;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The shared part of the insight commands: usage events are kept in the table
    /// ioffline_insight (made by DatabaseInitCommand) until the insight stream has taken them.
    /// </summary>
    abstract class InsightCommand : AbstractCommand
    {
        private static readonly object sendLock = new object();

        /// <summary>
        /// Keeps one event (its JSON) under kind.
        /// </summary>
        protected void StoreInsight(string kind, string eventJson)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "INSERT INTO ioffline_insight(insight_kind, event_data, created_date) VALUES(@p1,@p2,@p3)";
            cmd.Parameters.Add(new SQLiteParameter("@p1", kind));
            cmd.Parameters.Add(new SQLiteParameter("@p2", eventJson));
            cmd.Parameters.Add(new SQLiteParameter("@p3", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Puts every kept event of kind on the stream and removes those it took. Completes when
        /// all were taken (or none was waiting); otherwise reports an error and keeps the rest for
        /// the next attempt.
        /// </summary>
        protected void SendInsights(string kind)
        {
            lock (sendLock)
            {
                DataTable pending;
                using (SQLiteConnection conn = DBManager.Instance.Openconn())
                using (SQLiteCommand select = new SQLiteCommand("SELECT insight_id, event_data FROM ioffline_insight WHERE insight_kind=@p1 ORDER BY insight_id LIMIT 500", conn))
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(select))
                {
                    select.Parameters.Add(new SQLiteParameter("@p1", kind));
                    pending = new DataTable();
                    adapter.Fill(pending);
                }
                if (pending.Rows.Count == 0)
                {
                    notifyComplete(this, null);
                    return;
                }
                List<string> records = new List<string>();
                List<string> keys = new List<string>();
                foreach (DataRow row in pending.Rows)
                {
                    records.Add(row["event_data"].ToString());
                    keys.Add(row["insight_id"].ToString());
                }
                bool[] sent = RESTService.Instance.SendInsights(records, keys);
                int left = 0;
                for (int i = 0; i < sent.Length; i++)
                {
                    if (sent[i])
                    {
                        SQLiteCommand delete = new SQLiteCommand("DELETE FROM ioffline_insight WHERE insight_id=@p1");
                        delete.Parameters.Add(new SQLiteParameter("@p1", keys[i]));
                        DBManager.Instance.ExecuteQueryCommand(delete);
                        delete.Dispose();
                    }
                    else
                    {
                        left++;
                    }
                }
                if (left == 0)
                {
                    notifyComplete(this, null);
                }
                else
                {
                    notifyError("");
                }
            }
        }
    }
}
