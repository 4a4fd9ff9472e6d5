/*
 * Tests Form1.insertintomain_det_units against a live database reached through the "conectstr"
 * connection string, then reads back what it left in maindet and mainunits. Save runs the method
 * while a timer clicks away every message box and counts them; Query reads rows over a separate
 * connection with one @v parameter; Units flattens a detail's units into one comparable string.
 * The assembly attribute runs the tests one after another, so the timer only ever meets its own
 * test's message boxes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsApplication1.Tests
{
    // Runs against the SQL Server stand-in that the README's test command starts (db/schema.sql).
    public class Form1Tests
    {
        /// <summary>
        /// Ticks taken once per test run and prefixed to every idfarz, with a letter per case, so
        /// repeated runs on the same database never meet each other's rows.
        /// </summary>
        private static readonly string Run = DateTime.Now.Ticks.ToString();

        // Calls insertintomain_det_units with units "box" (bkg 12), "piece" (bkg 0) and "pack" (bkg 5),
        // answers each message box it shows, and returns how many it showed.
        private static int Save(Form1 form, string idfarz, ref string iddet, int firetxtiddetchang, int moreunit, string minputiddet)
        {
            int shown = 0;
            // A Windows Forms timer, ticking every 200 ms; its ticks still arrive while the
            // blocking call below sits in a modal message box's message loop.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms)
                    {
                        if (box.GetType().Name == "MessageBoxForm")
                        {
                            shown++;
                            // Clicking the accept button closes the box; returning at once handles
                            // at most one box per tick.
                            box.AcceptButton.PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
                // Units "box", "piece" and "pack" are given bkg 12, 0 and 5; the tests expect
                // "piece" to be stored with fbkg 1.
                form.insertintomain_det_units(idfarz, ref iddet, firetxtiddetchang, moreunit, "b1", "box", 12, "piece", 0, "pack", 5, "p1", minputiddet, "Ebox", "Epiece", "Epack", 1.5, 0.5, 2);
            }
            return shown;
        }

        private static List<string[]> Query(string sql, string value)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conectstr"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // Queries that take no value still get "", which their SQL never references.
                cmd.Parameters.Add("@v", SqlDbType.VarChar).Value = value;
                List<string[]> rows = new List<string[]>();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader[i].ToString();
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        private static string Units(string iddet)
        {
            // Units ordered by idunit, e.g. "1,box,Ebox,12;2,piece,Epiece,1;3,pack,Epack,5".
            return string.Join(";", Query("SELECT idunit, funit, fEunit, fbkg FROM mainunits WHERE iddet=@v ORDER BY idunit", iddet).ConvertAll(r => string.Join(",", r)));
        }

        [Fact]
        public void StartShowsFormWithEnterIddetCheckBox()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.True(form.Controls.Contains(form.chkenteriddet));
                Assert.True(form.chkenteriddet.Visible);
                Assert.False(form.chkenteriddet.Checked);
            }
        }

        [Fact]
        public void SavesItemsWithTheirUnitsOncePerIdfarz()
        {
            Form1 form = new Form1();
            string iddet = "kept";
            // With firetxtiddetchang 0 the row is written but iddet is left alone, and moreunit 1
            // saves only the first unit.
            Assert.Equal(0, Save(form, Run + "a", ref iddet, 0, 1, ""));
            Assert.Equal("kept", iddet);
            List<string[]> a = Query("SELECT iddet, fprcent_w, fprcent_s, fnumdim, fmodel FROM maindet WHERE idfarz=@v", Run + "a");
            Assert.Equal(new[] { "%", "%", "0", "" }, new[] { a[0][1], a[0][2], a[0][3], a[0][4] });
            Assert.Equal("1,box,Ebox,12", Units(a[0][0]));

            // With firetxtiddetchang 1, iddet takes the new row's id; moreunit 3 saves all three
            // units.
            Assert.Equal(0, Save(form, Run + "b", ref iddet, 1, 3, ""));
            List<string[]> b = Query("SELECT iddet FROM maindet WHERE idfarz=@v", Run + "b");
            Assert.Equal(b[0][0], iddet);
            Assert.Equal("1,box,Ebox,12;2,piece,Epiece,1;3,pack,Epack,5", Units(iddet));

            // A second save under the same idfarz must add neither a maindet row nor units.
            Assert.Equal(0, Save(form, Run + "b", ref iddet, 1, 3, ""));
            Assert.Single(Query("SELECT iddet FROM maindet WHERE idfarz=@v", Run + "b"));
            Assert.Equal(3, Query("SELECT idunit FROM mainunits WHERE iddet=@v", iddet).Count);
        }

        [Fact]
        public void CheckedEnterIddetSavesTheRowUnderTheChosenIddet()
        {
            // "0" is prefixed so an empty table, where MAX gives NULL and reads as "", yields 0 +
            // 1000 = 1000; a maximum of 57 reads as "057" and gives 1057.
            string chosen = (Convert.ToInt64("0" + Query("SELECT MAX(iddet) FROM maindet", "")[0][0]) + 1000).ToString();
            Form1 form = new Form1();
            string iddet = "kept";
            Assert.Equal(0, Save(form, Run + "f", ref iddet, 0, 1, ""));
            form.chkenteriddet.Checked = true;
            Assert.Equal(0, Save(form, Run + "c", ref iddet, 1, 1, chosen));
            Assert.Equal(chosen, iddet);
            Assert.Equal(chosen, Query("SELECT iddet FROM maindet WHERE idfarz=@v", Run + "c")[0][0]);
            Assert.Equal("1,box,Ebox,12", Units(chosen));
        }

        [Fact]
        public void EmptyIdfarzWritesNothing()
        {
            string before = Query("SELECT COUNT(*) FROM maindet", "")[0][0];
            string iddet = "kept";
            Assert.Equal(0, Save(new Form1(), "", ref iddet, 1, 3, ""));
            Assert.Equal(before, Query("SELECT COUNT(*) FROM maindet", "")[0][0]);
            Assert.Equal("kept", iddet);
        }

        [Fact]
        public void ADatabaseErrorIsLoggedAndShownAndIddetStays()
        {
            string held = "";
            // held receives an iddet already saved under Run + "d", so reusing it below makes the
            // database refuse the insert.
            Save(new Form1(), Run + "d", ref held, 1, 1, "");
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errors.log");
            // Deleted first so the assertion below sees only this call's log entry.
            File.Delete(log);
            Form1 form = new Form1();
            form.chkenteriddet.Checked = true;
            string iddet = "kept";
            Assert.Equal(1, Save(form, Run + "e", ref iddet, 1, 1, held));
            Assert.Equal("kept", iddet);
            Assert.Empty(Query("SELECT iddet FROM maindet WHERE idfarz=@v", Run + "e"));
            Assert.Contains(" opt_insertintomain_det_units ", File.ReadAllText(log));

            // The database is unreachable on the first call, then back.
            FieldInfo conectstr = typeof(Form1).GetField("conectstr", BindingFlags.NonPublic | BindingFlags.Instance);
            Form1 later = new Form1();
            // Nothing is expected to listen on port 1, so with the 2 s timeout the call fails and
            // shows one box; restoring the string lets the next save under the same idfarz
            // succeed.
            conectstr.SetValue(later, "Data Source=127.0.0.1,1;Connect Timeout=2;User ID=app;Password=app");
            Assert.Equal(1, Save(later, Run + "g", ref iddet, 1, 1, ""));
            conectstr.SetValue(later, ConfigurationManager.ConnectionStrings["conectstr"].ConnectionString);
            Assert.Equal(0, Save(later, Run + "g", ref iddet, 1, 1, ""));
            Assert.Equal(Query("SELECT iddet FROM maindet WHERE idfarz=@v", Run + "g")[0][0], iddet);
        }
    }
}
