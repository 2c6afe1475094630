/*
 * Edits one dbentry row, keyed by the heat id "hid" and the lead id "lidno". When szComm is empty,
 * it loads the entry into the form, chooses whether the place or drop panel shows, and builds the
 * penalty target list from the heat's dances. Otherwise szComm names a command. One SQL statement
 * is built for that command and run at the end, and szComm is set to "-1" before the run, or to
 * error text if the run throws.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.Odbc;

namespace Onsite_Server.Common
{
    public partial class ModCpl : System.Web.UI.Page
    {
        private OdbcConnection odbcCon = null;

        /// <summary>
        /// Reuses the open page connection or opens a new one, redirecting to the start page if
        /// that fails.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                {
                    odbcCon.Close();
                }
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Quotes a string for SQL by doubling backslashes and single quotes.
        /// </summary>
        private static string SqlStr(string sz)
        {
            return "'" + (sz ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        protected void Page_Unload( object sender, EventArgs e )
        {
            if( odbcCon != null )
            {
                odbcCon.Close();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            lblDesc.Text = HttpUtility.HtmlEncode(Request.QueryString["desc"]);
            // Both ids are parsed as decimal numbers.
            long uidht = long.Parse(Request.QueryString["hid"]);
            long lidlead = long.Parse(Request.QueryString["lidno"]);

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            int nRound = 0;
            if( !IsPostBack )
                ExprRINL.ValidationExpression = Global.szRINExpr;
            // An empty szComm is treated as the first load rather than a command.
            if (szComm.Value.Length == 0)
            {
                cmd.CommandText = "SELECT lidfollow, iplace, wcno, length(adjMarks)>0, iRound, dbentry.szNotes FROM dbentry, dbheat WHERE "
                    +"uidht=" + uidht + " AND uidheat=uidht AND lidlead=" + lidlead;

                OdbcDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    editLady.Text = "" + dr.GetInt32(0);
                    editPlace.Text = "" + dr.GetInt32(1);
                    editCompNo.Text = "" + dr.GetInt32(2);
                    // The place editor shows when adjMarks is non-empty. Otherwise the drop option
                    // shows.
                    showPlace.Visible = dr.GetBoolean(3);
                    showDrop.Visible = !(showPlace.Visible);
                    nRound = dr.GetInt32(4);
                    // A bye is offered only for rounds above 0.
                    showBye.Visible = nRound > 0;
                    // The round travels in a hidden field, because the command branch reads it
                    // back on the postback.
                    iRound.Value = ""+nRound;
                    editNote.Text = dr.GetString(5);
                    dr.Close();
                    PenTgt.Items.Clear();
                    // "All" uses value 4, the target that the finals penalty also forces.
                    PenTgt.Items.Add(new ListItem("All", "4"));
                    cmd.CommandText = "SELECT szdances FROM dbheat WHERE uidheat=" + uidht;
                    string dances = cmd.ExecuteScalar().ToString();
                    for (int i = 0; i < dances.Length; i++)
                    {
                        // Gives dance i the bit 0x10 shifted left by 2i, stored as hex. For
                        // example, three dances get 10, 40 and 100.
                        int j = 0x10 << (i*2);
                        PenTgt.Items.Add(new ListItem(dances[i].ToString(), j.ToString("X")));
                    }
                }
                else
                {
                    szComm.Value = "Unable to find entry.\n perhaps it is deleted, refresh to continue.";
                }
                PenType.Attributes.Add("onchange", "PenTypeChg()");
                return;
            }

            nRound = int.Parse(iRound.Value);
            if (szComm.Value == "Scratch")
            {
                // The XOR toggles the 0x010 bit, so scratching twice restores it. None of the
                // branches below match "Scratch", so this text is kept.
                cmd.CommandText = "UPDATE dbentry SET fCheckin=fCheckin^"+0x010+" WHERE lidlead="+lidlead +" AND uidht=" + uidht;
            }

            if (szComm.Value == "Drop")
            {
                cmd.CommandText = "DELETE FROM dbentry WHERE lidlead=" + lidlead +" AND uidht=" + uidht;
            }
            else if (szComm.Value == "Bye")
            {
                // Finds the heat with the same uidbase one round lower, e.g. round 2 looks for
                // round 1. The entry is moved there with the 0x008 check-in bit set.
                cmd.CommandText = "SELECT uidheat FROM dbheat WHERE uidbase=" + uidht + " AND iRound=" + (nRound-1);
                string uidhtDest = cmd.ExecuteScalar().ToString();
                cmd.CommandText = "UPDATE dbentry SET uidht=" + uidhtDest + ",uidgp=" + uidhtDest 
                    + " , fcheckin=fcheckin|" + 0x008 + " WHERE " +
                        " lidlead=" + lidlead +" AND uidht=" + uidht;
            }
            else if (szComm.Value == "Lady")
            {
                // When no competitor has the typed id, the command is left empty instead of
                // updating the follow.
                cmd.CommandText = "SELECT count(*) FROM dbcomp WHERE lidno=" + SqlStr(editLady.Text);
                if (int.Parse(cmd.ExecuteScalar().ToString()) == 0)
                {
                    cmd.CommandText = "";
                }
                else
                {
                    cmd.CommandText = "UPDATE dbentry SET lidfollow=" + SqlStr(editLady.Text) +" WHERE lidlead=" + lidlead +" AND uidht=" + uidht;
                }
            }
            else if (szComm.Value == "Number")
            {
                cmd.CommandText = "UPDATE dbentry SET wcno=" + SqlStr(editCompNo.Text) + " WHERE lidlead=" + lidlead +" AND uidht=" + uidht;
            }
            else if (szComm.Value == "Place")
            {
                    cmd.CommandText = "UPDATE dbentry SET iPlace=" + SqlStr(editPlace.Text) + " WHERE lidlead=" + lidlead +" AND uidht=" + uidht;
            }
            else if (szComm.Value == "Note")
            {
                cmd.CommandText = "UPDATE dbentry SET szNotes=" + SqlStr(editNote.Text) + " WHERE lidlead=" + lidlead +" AND uidht=" + uidht;
            }
            else if (szComm.Value == "Penalty")
            {
                // Type "0" clears the penalty by removing the 0x060 bits from the heat and zeroing
                // fDisq. Any other type sets those bits and ORs a code into fDisq. The heat update
                // runs here, and the entry update runs at the end.
                uint sCode = 0;
                if (PenType.SelectedValue == "0")
                {
                    cmd.CommandText = "UPDATE dbheat SET fflags=fflags&(~" + (uint)0x060 + ") WHERE uidheat = " + uidht;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbentry SET fDisq=0  WHERE uidht=" + uidht +" AND lidlead=" + lidlead;

                }
                else
                {
                    int iType = int.Parse(PenType.SelectedValue);
                   int iTarg = int.Parse(PenTgt.SelectedValue, System.Globalization.NumberStyles.HexNumber);
                    if (iType == 2) iTarg = 0x04;// set 4 for finals
                    int iAmt = int.Parse(PenAmt.SelectedValue);
                    if (iAmt == 0) iAmt = 3;
                    // Example: type 1, target 0x40 and amount 2 give 0x40*2+1 = 129. Type 2 forces
                    // the target to 4, and amount 0 becomes 3.
                    sCode = (uint)(iTarg * iAmt + iType);
                    cmd.CommandText = "UPDATE dbheat SET fflags=fflags|" + (uint)0x060 + " WHERE uidheat = " + uidht;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbentry SET fDisq=fDisq|" + sCode + " WHERE uidht=" + uidht + " AND lidlead=" + lidlead;
                }
            }
            szComm.Value = "-1";
            try
            {
                Global.ExecuteNonQuery(cmd);
            }
            catch
            {
                szComm.Value = "Error modifying record\ninvalid number input or duplicate entry";
            }
        }
    }
}
