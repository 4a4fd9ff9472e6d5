/*
 * Creates or reuses a maindet row keyed by idfarz, writes its columns from the form's G fields,
 * and adds up to three mainunits rows for it on SQL Server. insertintomain_det_units drives the
 * flow in this order: an insert-if-absent on a kept-open connection, Getcodes to read back the
 * row's first column as its id, updatemaindet to write the columns on a fresh connection, then the
 * units insert on a second kept-open connection. The two kept connections and their commands live
 * in fields and are rebuilt whenever they are not open, so parameters added to them persist across
 * calls. Errors inside insertintomain_det_units are logged by savrerr and shown in a message box,
 * not thrown.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data;
using System.Windows.Forms;

namespace WindowsApplication1
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// insertintomain_det_units reads these G fields and hands each to updatemaindet by
        /// position, numbers first turned into strings with Conversions.ToString, so each one fills
        /// one maindet column.
        /// </summary>
        private bool Gservice;

        private bool Gchkrased;

        private bool Gexpdate;

        private int Gnumdim;

        private double Gnum;

        private double Gdep;

        private double Gwid;

        private double Ghig;

        private double Gdarb;

        private int Gpr_rpolicy;

        private double Gratpr_r1;

        private double Gratpr_r2;

        private double Gratpr_r3;

        private double Gratpr_r4;

        private double Gratpr_r5;

        private double Grat_gomhor;

        private double Grat_mandob;

        private double Gtaxp;

        private int Gpr_spolicy;

        private bool Gqu_tow;

        private bool Galarm_w;

        private bool Galarm_s;

        private string Gftxtalarm_s;

        private double Gpdis_w;

        private string Gefect_w;

        private double Gpotherdis_w;

        private double Gpdis_s1;

        private double Gpdis_s2;

        private double Gpdis_s3;

        private double Gpdis_s4;

        private double Gpdis_s5;

        private double Gpotherdis_s;

        private string Gfmodel;

        private string Gfnote;

        private double Gfqunit1_max;

        private double Gfqunit1_min;

        private string Gefect_s;

        private bool Gshowpr_sd_s;

        private bool Gshowpdis_s;

        private bool Gshowpotherdis_s;

        private bool Gshowpr_sd_w;

        private bool Gshowpdis_w;

        private bool Gshowpotherdis_w;

        private bool Gshowtaxp;

        /// <summary>
        /// Gidpersonnew, Gidpersonnew2 and Gidpersonnew3 sit at the places that the names list in
        /// updatemaindet gives to idcompany1, idcompany2 and idcompany3.
        /// </summary>
        private string Gidpersonnew;

        private string Gidpersonnew2;

        private string Gidpersonnew3;

        private double mpr_r1un1;

        private double mpr_r2un1;

        private double mpr_r3un1;

        private double mpr_r4un1;

        private double mpr_r5un1;

        private double mpr_marketun1;

        private double mpr_r1un2;

        private double mpr_r2un2;

        private double mpr_r3un2;

        private double mpr_r4un2;

        private double mpr_r5un2;

        private double mpr_marketun2;

        private double mpr_r1un3;

        private double mpr_r2un3;

        private double mpr_r3un3;

        private double mpr_r4un3;

        private double mpr_r5un3;

        private double mpr_marketun3;

        /// <summary>
        /// Every connection opened here is built from this string, both the kept ones and the
        /// per-call ones in Getcodes and updatemaindet.
        /// </summary>
        private string conectstr;

        /// <summary>
        /// Kept connection and command for the maindet insert; the command's parameters survive
        /// between calls until the connection is found not open and both are rebuilt.
        /// </summary>
        private System.Data.SqlClient.SqlConnection Conninsertintomain;

        private System.Data.SqlClient.SqlCommand cmdinsertintomain;

        /// <summary>
        /// Kept connection and command for the mainunits insert, rebuilt on the same rule as the
        /// pair above.
        /// </summary>
        private System.Data.SqlClient.SqlConnection Conninsertintomain2;

        private System.Data.SqlClient.SqlCommand cmdinsertintomain2;

        /// <summary>
        /// When checked, the caller's minputiddet is inserted as the new row's iddet instead of
        /// letting the identity column choose it.
        /// </summary>
        internal virtual CheckBox chkenteriddet { get; set; }

        /// <summary>
        /// munitN, mEunitN, mbkgN and mwightunN describe unit N, and moreunit says how many of the
        /// three units go into mainunits. iddet is written back only when firetxtiddetchang is 1
        /// and every step succeeds; on an empty midfarz, a missing row or an error it keeps the
        /// caller's value.
        /// </summary>
        public void insertintomain_det_units(string midfarz, ref string iddet, int firetxtiddetchang, int moreunit, string idbranch, string munit1, double mbkg1, string munit2, double mbkg2, string munit3, double mbkg3, string idprogramitems, string minputiddet, string mEunit1, string mEunit2, string mEunit3, double mwightun1, double mwightun2, double mwightun3)
        {
            try
            {
                // VB string comparison treats Nothing as "", so a null midfarz also returns here,
                // before any database work.
                if (Operators.CompareString(midfarz, "", false) == 0)
                {
                    return;
                }

                // The connection and command are created once and kept in fields, so every later
                // call reuses them while the connection stays open. @idfarz is added here, and
                // @minputiddet by the first call with chkenteriddet checked. Later calls only
                // change values and CommandText.
                if (Information.IsNothing(this.Conninsertintomain) || this.Conninsertintomain.State != ConnectionState.Open)
                {
                    this.Conninsertintomain = new System.Data.SqlClient.SqlConnection(this.conectstr);
                    this.Conninsertintomain.Open();
                    this.cmdinsertintomain = this.Conninsertintomain.CreateCommand();
                    this.cmdinsertintomain.CommandTimeout = 300;
                    this.cmdinsertintomain.Parameters.Add("@idfarz", SqlDbType.VarChar);
                }
                this.cmdinsertintomain.Parameters["@idfarz"].Value = midfarz;

                if (this.chkenteriddet.Checked)
                {
                    // A rebuilt command starts without @minputiddet, and an existing one already
                    // has it, so the check adds it once per command; it then stays on later
                    // unchecked calls, whose text does not use it.
                    if (!this.cmdinsertintomain.Parameters.Contains("@minputiddet"))
                        this.cmdinsertintomain.Parameters.Add("@minputiddet", SqlDbType.VarChar);
                    this.cmdinsertintomain.Parameters["@minputiddet"].Value = minputiddet;
                    // An explicit iddet needs IDENTITY_INSERT on. The closing off matters because
                    // the connection is kept: the else-branch insert gives no iddet, which SQL
                    // Server refuses while IDENTITY_INSERT is on for the table. Because of the not
                    // exists guard, minputiddet is ignored when idfarz already has a row: with
                    // idfarz "A" stored under iddet 7 and minputiddet "9", nothing is inserted and
                    // middet later reads "7".
                    this.cmdinsertintomain.CommandText = @"
SET IDENTITY_INSERT dbo.maindet off
SET IDENTITY_INSERT dbo.maindet on
INSERT INTO maindet (iddet,idfarz) select @minputiddet,@idfarz where  not exists (SELECT idfarz FROM maindet where idfarz=@idfarz)
SET IDENTITY_INSERT dbo.maindet off
";
                }
                else
                {
                    // The identity column assigns iddet; the not exists guard means a second call
                    // for the same idfarz adds no row and the update below reuses the first one.
                    this.cmdinsertintomain.CommandText = "INSERT INTO maindet (idfarz) select @idfarz where  not exists (SELECT idfarz FROM maindet where idfarz=@idfarz)";
                }
                this.cmdinsertintomain.ExecuteNonQuery();
                string middet = "";
                string mcode2 = "";
                string mcode3 = "";
                string mcode4 = "";

                // ExecuteNonQuery returns no id, so the row is read back by idfarz; middet
                // receives its first column and the other three refs are not used further.
                Getcodes("maindet", "idfarz", midfarz, false, ref middet, ref mcode2, ref mcode3, ref mcode4);
                // No row, or a NULL first column (read as ""), ends the call before the update and
                // the units, leaving iddet as passed.
                if (Operators.CompareString(middet, "", false) == 0)
                {
                    return;
                }

                // middet is joined into the text as read from the database. Every @name here must
                // appear in the names list of updatemaindet, or the statement runs without a value
                // for it and fails.
                string text = "Update maindet SET idcompany1=@idcompany1,idcompany2=@idcompany2,idcompany3=@idcompany3,fmodel=@fmodel,fnumdim=@fnumdim,fnum=@fnum,fdep=@fdep,fwid=@fwid,fhig=@fhig,fdarb=@fdarb,fprnum=@fprnum,fratpr_r1=@fratpr_r1,fratpr_r2=@fratpr_r2,fratpr_r3=@fratpr_r3,fratpr_r4=@fratpr_r4,fratpr_r5=@fratpr_r5,frat_gomhor=@frat_gomhor,frat_mandob=@frat_mandob,fpr_byqu_s=@fpr_byqu_s,fservice=@fservice,fchkrased=@fchkrased,ftaxp=@ftaxp,fexpdate=@fexpdate,fpr_spolicy=@fpr_spolicy,fpr_rpolicy=@fpr_rpolicy,fcalcpr_rfromfirst=@fcalcpr_rfromfirst,fqu_tow=@fqu_tow,fser=@fser,fvis=@fvis,falarm_s=@falarm_s,ftxtalarm_s=@ftxtalarm_s,falarm_w=@falarm_w,ftxtalarm_w=@ftxtalarm_w,fpdis_w=@fpdis_w,fprcent_w=@fprcent_w,fefect_w=@fefect_w,fpdis_s1=@fpdis_s1,fpdis_s2=@fpdis_s2,fpdis_s3=@fpdis_s3,fpdis_s4=@fpdis_s4,fpdis_s5=@fpdis_s5,fprcent_s=@fprcent_s,fefect_s=@fefect_s,fpotherdis_w=@fpotherdis_w,fpotherdis_s=@fpotherdis_s,fnote=@fnote,fshowpr_sd_s=@fshowpr_sd_s, fshowpdis_s=@fshowpdis_s, fshowpotherdis_s=@fshowpotherdis_s, fshowpr_sd_w=@fshowpr_sd_w, fshowpdis_w=@fshowpdis_w, fshowpotherdis_w=@fshowpotherdis_w, fshowtaxp=@fshowtaxp,fbounsforqu_s=@fbounsforqu_s where iddet=" + middet;
                // Arguments are matched to columns by position only, so inserting or dropping one
                // shifts every later column. For example the second value, Gidpersonnew, fills
                // @idcompany1, "" goes to fprnum and ftxtalarm_w, "%" to fprcent_w and fprcent_s,
                // and false to fpr_byqu_s, fcalcpr_rfromfirst, fser, fvis and fbounsforqu_s. This
                // runs on its own connection with no shared transaction, so if it throws, a row
                // just inserted above keeps only idfarz.
                updatemaindet(text, "", this.Gidpersonnew, this.Gidpersonnew2, this.Gidpersonnew3, "", "", this.Gfmodel, Conversions.ToString(this.Gnumdim), Conversions.ToString(this.Gnum), Conversions.ToString(this.Gdep), Conversions.ToString(this.Gwid), Conversions.ToString(this.Ghig), Conversions.ToString(this.Gdarb), "", Conversions.ToString(this.Gratpr_r1), Conversions.ToString(this.Gratpr_r2), Conversions.ToString(this.Gratpr_r3), Conversions.ToString(this.Gratpr_r4), Conversions.ToString(this.Gratpr_r5), Conversions.ToString(this.Grat_gomhor), Conversions.ToString(this.Grat_mandob), Conversions.ToString(this.Gfqunit1_max), Conversions.ToString(this.Gfqunit1_min), false, this.Gservice, this.Gchkrased, Conversions.ToString(this.Gtaxp), this.Gexpdate, this.Gpr_spolicy, this.Gpr_rpolicy, false, this.Gqu_tow, false, false, this.Galarm_s, this.Gftxtalarm_s, this.Galarm_w, "", Conversions.ToString(this.Gpdis_w), "%", this.Gefect_w, Conversions.ToString(this.Gpdis_s1), Conversions.ToString(this.Gpdis_s2), Conversions.ToString(this.Gpdis_s3), Conversions.ToString(this.Gpdis_s4), Conversions.ToString(this.Gpdis_s5), "%", this.Gefect_s, Conversions.ToString(this.Gpotherdis_w), Conversions.ToString(this.Gpotherdis_s), this.Gfnote, this.Gshowpr_sd_s, this.Gshowpdis_s, this.Gshowpotherdis_s, this.Gshowpr_sd_w, this.Gshowpdis_w, this.Gshowpotherdis_w, this.Gshowtaxp, false, idbranch, middet, idprogramitems);
                // The units connection is kept open, just like the main one. All parameters for
                // the three units are added at that time, whatever moreunit is. SQL Server accepts
                // parameters that the text does not reference, so unit 2 and 3 values may be sent
                // and not used.
                if (Information.IsNothing(this.Conninsertintomain2) || this.Conninsertintomain2.State != ConnectionState.Open)
                {
                    this.Conninsertintomain2 = new System.Data.SqlClient.SqlConnection(this.conectstr);
                    this.Conninsertintomain2.Open();
                    this.cmdinsertintomain2 = this.Conninsertintomain2.CreateCommand();
                    this.cmdinsertintomain2.CommandTimeout = 300;
                    this.cmdinsertintomain2.Parameters.Add("@iddet", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@idprogramitems", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@idunit", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@funit", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fEunit", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r1un1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r2un1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r3un1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r4un1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r5un1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_marketun1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fbkg", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fwightun1", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@idunit2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@funit2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fEunit2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r1un2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r2un2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r3un2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r4un2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r5un2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_marketun2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fbkg2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fwightun2", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@idunit3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@funit3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fEunit3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r1un3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r2un3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r3un3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r4un3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_r5un3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@mpr_marketun3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fbkg3", SqlDbType.VarChar);
                    this.cmdinsertintomain2.Parameters.Add("@fwightun3", SqlDbType.VarChar);
                }
                // Columns and values match by place, not by name: fpr_market is the tenth column
                // and takes @mpr_marketun1, ahead of fpr_r4 and fpr_r5, and fwight takes
                // @fwightun1. Each SELECT yields a row only when that (iddet, idunit) pair is
                // absent.
                string unitstext = "INSERT INTO mainunits (iddet,idunit,funit,fEunit,fbkg,fwight,fpr_r1,fpr_r2,fpr_r3,fpr_market,fpr_r4,fpr_r5) \r\n                                                             select @iddet,@idunit,@funit,@fEunit,@fbkg,@fwightun1,@mpr_r1un1,@mpr_r2un1,@mpr_r3un1,@mpr_marketun1,@mpr_r4un1,@mpr_r5un1 where  not exists (SELECT iddet,idunit FROM mainunits where iddet=@iddet and idunit=@idunit)";
                // moreunit 1 or less inserts unit 1 alone, 2 adds unit 2, and 3 or more adds units
                // 2 and 3; the text is rebuilt on each call, so a smaller moreunit than last time
                // drops the extra branches.
                if (moreunit > 1)
                {
                    unitstext += " UNION ALL Select @iddet,@idunit2,@funit2,@fEunit2,@fbkg2,@fwightun2,@mpr_r1un2,@mpr_r2un2,@mpr_r3un2,@mpr_marketun2,@mpr_r4un2,@mpr_r5un2  where  Not exists (Select iddet, idunit FROM mainunits where iddet=@iddet And idunit=@idunit2)";
                }

                if (moreunit > 2)
                {
                    unitstext += " UNION ALL Select @iddet,@idunit3,@funit3,@fEunit3,@fbkg3,@fwightun3,@mpr_r1un3,@mpr_r2un3,@mpr_r3un3,@mpr_marketun3,@mpr_r4un3,@mpr_r5un3  where  Not exists (Select iddet, idunit FROM mainunits where iddet=@iddet And idunit=@idunit3)";
                }

                this.cmdinsertintomain2.CommandText = unitstext;
                // All rows share @iddet, and the unit ids are the fixed strings "1", "2" and "3",
                // which the not exists checks compare against.
                this.cmdinsertintomain2.Parameters["@iddet"].Value = middet;
                this.cmdinsertintomain2.Parameters["@idprogramitems"].Value = idprogramitems;
                this.cmdinsertintomain2.Parameters["@idunit"].Value = "1";
                this.cmdinsertintomain2.Parameters["@funit"].Value = munit1;
                this.cmdinsertintomain2.Parameters["@fEunit"].Value = mEunit1;
                this.cmdinsertintomain2.Parameters["@mpr_r1un1"].Value = this.mpr_r1un1;
                this.cmdinsertintomain2.Parameters["@mpr_r2un1"].Value = this.mpr_r2un1;
                this.cmdinsertintomain2.Parameters["@mpr_r3un1"].Value = this.mpr_r3un1;
                this.cmdinsertintomain2.Parameters["@mpr_r4un1"].Value = this.mpr_r4un1;
                this.cmdinsertintomain2.Parameters["@mpr_r5un1"].Value = this.mpr_r5un1;
                this.cmdinsertintomain2.Parameters["@mpr_marketun1"].Value = this.mpr_marketun1;
                // A zero weight is stored as 1: mbkg1 = 0 gives fbkg 1, mbkg1 = 12 gives 12;
                // negative values pass through as they are.
                if (mbkg1 != 0.0)
                    this.cmdinsertintomain2.Parameters["@fbkg"].Value = mbkg1;
                else
                {
                    this.cmdinsertintomain2.Parameters["@fbkg"].Value = 1;
                }

                this.cmdinsertintomain2.Parameters["@fwightun1"].Value = mwightun1;
                this.cmdinsertintomain2.Parameters["@idunit2"].Value = "2";
                this.cmdinsertintomain2.Parameters["@funit2"].Value = munit2;
                this.cmdinsertintomain2.Parameters["@fEunit2"].Value = mEunit2;
                this.cmdinsertintomain2.Parameters["@mpr_r1un2"].Value = this.mpr_r1un2;
                this.cmdinsertintomain2.Parameters["@mpr_r2un2"].Value = this.mpr_r2un2;
                this.cmdinsertintomain2.Parameters["@mpr_r3un2"].Value = this.mpr_r3un2;
                this.cmdinsertintomain2.Parameters["@mpr_r4un2"].Value = this.mpr_r4un2;
                this.cmdinsertintomain2.Parameters["@mpr_r5un2"].Value = this.mpr_r5un2;
                this.cmdinsertintomain2.Parameters["@mpr_marketun2"].Value = this.mpr_marketun2;
                if (mbkg2 != 0.0)
                    this.cmdinsertintomain2.Parameters["@fbkg2"].Value = mbkg2;
                else
                {
                    this.cmdinsertintomain2.Parameters["@fbkg2"].Value = 1;
                }

                this.cmdinsertintomain2.Parameters["@fwightun2"].Value = mwightun2;
                this.cmdinsertintomain2.Parameters["@idunit3"].Value = "3";
                this.cmdinsertintomain2.Parameters["@funit3"].Value = munit3;
                this.cmdinsertintomain2.Parameters["@fEunit3"].Value = mEunit3;
                this.cmdinsertintomain2.Parameters["@mpr_r1un3"].Value = this.mpr_r1un3;
                // Values are bound by name, so the order of these assignments has no effect.
                this.cmdinsertintomain2.Parameters["@mpr_r3un3"].Value = this.mpr_r3un3;
                this.cmdinsertintomain2.Parameters["@mpr_r2un3"].Value = this.mpr_r2un3;
                this.cmdinsertintomain2.Parameters["@mpr_r4un3"].Value = this.mpr_r4un3;
                this.cmdinsertintomain2.Parameters["@mpr_r5un3"].Value = this.mpr_r5un3;
                this.cmdinsertintomain2.Parameters["@mpr_marketun3"].Value = this.mpr_marketun3;
                if (mbkg3 != 0.0)
                    this.cmdinsertintomain2.Parameters["@fbkg3"].Value = mbkg3;
                else
                {
                    this.cmdinsertintomain2.Parameters["@fbkg3"].Value = 1;
                }

                this.cmdinsertintomain2.Parameters["@fwightun3"].Value = mwightun3;
                // One statement inserts all selected units, so a unit already present is skipped
                // while the missing ones still go in.
                this.cmdinsertintomain2.ExecuteNonQuery();
                // Reached only after both inserts and the update succeed; any other
                // firetxtiddetchang value leaves iddet alone.
                if (firetxtiddetchang == 1)
                    iddet = middet;
            }
            catch (Exception localException)
            {
                // Records the exception in the VB Err object, which ClearProjectError resets after
                // the message box.
                ProjectData.SetProjectError(localException);
                // The place tag names this method in the log. If writing the log throws, that
                // exception leaves the catch before the message box and reaches the caller.
                savrerr("opt_insertintomain_det_units", localException.Message);
                // The box waits for OK, and nothing is rethrown, so the caller cannot tell failure
                // from success except by iddet left unchanged.
                Interaction.MsgBox(localException.Message + " " + localException.Source, MsgBoxStyle.OkOnly);

                ProjectData.ClearProjectError();
            }
        }

        // Looks up the row of table whose field equals value and hands back its first four
        // columns (for maindet: iddet, idfarz, ...). When no row matches, the refs keep what the
        // caller passed. Errors go up to the caller's catch.
        public void Getcodes(string table, string field, string value, bool mopt, ref string mcode1, ref string mcode2, ref string mcode3, ref string mcode4)
        {
            // A fresh connection per call, closed when the using block ends, separate from the
            // kept connections.
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.conectstr))
            {
                conn.Open();
                System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                // table and field are placed into the SQL text as given, so they must be real
                // table and column names; only value travels as a parameter.
                cmd.CommandText = "SELECT * FROM " + table + " WHERE " + field + "=@value";
                cmd.Parameters.Add("@value", SqlDbType.VarChar).Value = value;
                using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first returned row is read, and with no ORDER BY which row that is
                    // among several matches is up to the server. The table needs at least four
                    // columns, and a NULL column reads as "".
                    if (reader.Read())
                    {
                        mcode1 = reader[0].ToString();
                        mcode2 = reader[1].ToString();
                        mcode3 = reader[2].ToString();
                        mcode4 = reader[3].ToString();
                    }
                }
            }
        }

        // Runs text with every value as a VarChar parameter named after the column it fills
        // (values[0] is the first value after text; an empty name fills no column). A value that
        // nothing has set goes as DBNull. Errors go up to the caller's catch.
        public void updatemaindet(string text, params object[] values)
        {
            // Sixty-two names, one per value position. The empty entries at 0, 4 and 5 consume a
            // value without making a parameter. More than 62 values makes names[i] throw
            // IndexOutOfRangeException, and fewer simply leave the later names unbound. For
            // example values[1] becomes @idcompany1 and values[61] becomes @idprogramitems.
            string[] names = ",idcompany1,idcompany2,idcompany3,,,fmodel,fnumdim,fnum,fdep,fwid,fhig,fdarb,fprnum,fratpr_r1,fratpr_r2,fratpr_r3,fratpr_r4,fratpr_r5,frat_gomhor,frat_mandob,fqunit1_max,fqunit1_min,fpr_byqu_s,fservice,fchkrased,ftaxp,fexpdate,fpr_spolicy,fpr_rpolicy,fcalcpr_rfromfirst,fqu_tow,fser,fvis,falarm_s,ftxtalarm_s,falarm_w,ftxtalarm_w,fpdis_w,fprcent_w,fefect_w,fpdis_s1,fpdis_s2,fpdis_s3,fpdis_s4,fpdis_s5,fprcent_s,fefect_s,fpotherdis_w,fpotherdis_s,fnote,fshowpr_sd_s,fshowpdis_s,fshowpotherdis_s,fshowpr_sd_w,fshowpdis_w,fshowpotherdis_w,fshowtaxp,fbounsforqu_s,idbranch,iddet,idprogramitems".Split(',');
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.conectstr))
            {
                conn.Open();
                System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                // The same 300-second timeout as the kept commands, since the update can touch a
                // large row.
                cmd.CommandTimeout = 300;
                cmd.CommandText = text;
                for (int i = 0; i < values.Length; i++)
                {
                    // Skipping empty names keeps the positions of later values aligned with their
                    // columns.
                    if (Operators.CompareString(names[i], "", false) != 0)
                        cmd.Parameters.Add("@" + names[i], SqlDbType.VarChar).Value = Information.IsNothing(values[i]) ? DBNull.Value : values[i];
                }
                // The affected row count is ignored, so a WHERE matching no row passes silently.
                cmd.ExecuteNonQuery();
            }
        }

        // Saves an error as a line with the time, the place and the message in errors.log beside
        // the program, not in the database, which is often what failed.
        public void savrerr(string place, string message)
        {
            // Each call opens, appends to and closes the file, creating it when absent; the
            // separator is a CR LF, one line per error.
            System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errors.log"), Conversions.ToString(DateAndTime.Now) + " " + place + " " + message + "\r\n");
        }
    }
}
