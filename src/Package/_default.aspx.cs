/*
 * Manages an event's ticket setup: seating sections, packages, the youth, adult and pro fees, and
 * lock flags. All of it is kept as rows of the dbtix table, told apart by wsectno. Positive values
 * are seating sections, and ClearPkg removes wsectno 0 rows as packages. Rows -1 and -2 hold the
 * seating and package lock flags in fpass, and rows -3 to -5 hold the fee tiers. Page_Load loads
 * the lists, locks and fees once. Grid edits and deletes are queued by the GridView handlers in
 * szCmdUpd/szCmdDel with their arguments, then run over ODBC by the matching SqlDataSource
 * handlers later in the same postback.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Text;
using System.Data.Odbc;

namespace Onsite_Server.Package
{
    public class _default : System.Web.UI.Page
    {
        /// <summary>
        /// One connection per page request. GetOpenCon opens it lazily and Page_Unload closes it.
        /// </summary>
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Set by a GridView Updating or Deleting handler and run by the matching SqlDataSource
        /// handler that fires after it. An empty string means there is nothing to run.
        /// </summary>
        private string szCmdUpd = "";
        private string szCmdDel = "";
        /// <summary>
        /// Values bound in order to the ? markers of szCmdUpd. rgDelArgs does the same for
        /// szCmdDel.
        /// </summary>
        private object[] rgUpdArgs = new object[0];
        private object[] rgDelArgs = new object[0];
        /// <summary>
        /// 0 means unlocked and anything else means locked. These are plain fields, so they start
        /// at 0 on every request. LockSeat and LockPkg rebuild them from the lock button captions
        /// instead.
        /// </summary>
        int fLockSeats, fLockPass;

        protected HtmlForm form1;
        protected TextBox txtYouthAge;
        protected TextBox txtYouthFee;
        protected TextBox txtYouthDesc;
        protected TextBox txtAdultFee;
        protected TextBox txtAdultDesc;
        protected TextBox txtProFee;
        protected TextBox txtProDesc;
        protected Button btnCompFee;
        protected HtmlTable tblSeating;
        protected TextBox txtCSects;
        protected TextBox txtSeatLbl;
        protected TextBox txtCSeats;
        protected DropDownList lstSeatSes;
        protected Button btnLockSeat;
        protected SqlDataSource DSSeats;
        protected GridView DGSeats;
        protected HtmlTable tblPackage;
        protected TextBox txtPkgDesc;
        protected DropDownList lstPkgSeat;
        protected ListBox lstPkgSes;
        protected TextBox txtCHotel;
        protected CheckBox chkHotelDbl;
        protected CheckBox chkPkgSpec;
        protected CheckBox chkPkgAm;
        protected CheckBox chkPkgPro;
        protected TextBox txtPkgRqd;
        protected TextBox txtPkgCost;
        protected Button Button1;
        protected PlaceHolder lblHelp;
        protected Button btnLockPkg;
        protected HtmlGenericControl divPkg;
        protected SqlDataSource DSPackage;
        protected GridView DGPackage;
        protected TextBox txtFloorPlan;
        protected HiddenField szMsg;
        protected HiddenField SeatScrollPos;
        protected HiddenField PkgScrollPos;

        /// <summary>
        /// Returns the cached connection, replacing it when it is missing or not open. If Open
        /// throws, the user is redirected to ../default.aspx instead of the page carrying on.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                    odbcCon.Close();
                odbcCon = Global.conEvent();

                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect("../default.aspx");           // Test connection string
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// ODBC binds ? markers by position, so the names p0, p1… are only labels and rgArgs must
        /// follow the ? order in the SQL. Clearing first lets one command object be reused for
        /// several statements, as CreateSeating and btnCompFee_Click1 do. Null entries become
        /// DBNull.Value so they are sent as SQL NULL.
        /// </summary>
        private static void AddArgs(OdbcCommand odbcC, object[] rgArgs)
        {
            odbcC.Parameters.Clear();
            for (int i = 0; i < rgArgs.Length; i++)
                odbcC.Parameters.AddWithValue("p" + i, rgArgs[i] ?? DBNull.Value);
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Global.VerifyCreds(8);

            // Built on every request because its connection string also feeds both SqlDataSource
            // controls. It is only executed on the first load.
            OdbcCommand odbcCmd = new OdbcCommand("SELECT uidheat FROM dbheat WHERE uidheat<0xFF ORDER BY uidheat", GetOpenCon());
            DSSeats.ConnectionString = odbcCmd.Connection.ConnectionString;
            DSPackage.ConnectionString = odbcCmd.Connection.ConnectionString;

            // Ensures the data source handlers only run SQL that a grid handler queued during this
            // same request.
            szCmdUpd = szCmdDel = "";

            // The lists, captions and fee boxes are filled only on the first load. Refilling them
            // on a postback would throw away the user's selections and typed values.
            if (!IsPostBack)
            {
                OdbcDataReader odbcDR = odbcCmd.ExecuteReader();
                lstPkgSes.Items.Clear();
                lstSeatSes.Items.Clear();
                // "All" sits at index 0. CreateSeating uses the list index, not the item text, as
                // the session number, so index 1 is stored as session 1.
                lstSeatSes.Items.Add("All");
                // A package can span several sessions. CreatePackage joins the selected indices
                // into one comma list.
                lstPkgSes.SelectionMode = ListSelectionMode.Multiple;
                while (odbcDR.Read())
                {
                    lstPkgSes.Items.Add(odbcDR.GetInt64(0) + "");
                    lstSeatSes.Items.Add(odbcDR.GetInt64(0) + "");
                }

                odbcDR.Close();
                FillSeatList();
                // Descending order puts -1 first, then -2, then the fee rows.
                odbcCmd.CommandText = "SELECT wsectno, fpass, szsectid from dbtix where wsectno<0 ORDER BY wsectno DESC";
                odbcDR = odbcCmd.ExecuteReader();
                if (odbcDR.Read())
                {
                    // The first row seeds both flags and the floor plan. With rows -1 (fpass 1)
                    // and -2 (fpass 0), both flags first become 1. The next read sees -2, so only
                    // fLockPass is reset to 0.
                    fLockSeats = fLockPass = (int) odbcDR.GetInt64(1);
                    txtFloorPlan.Text = odbcDR.GetString(2);
                    odbcDR.Read();
                    if (odbcDR.GetInt32(0) == -1)
                    {
                        fLockSeats = (int)odbcDR.GetInt64(1);
                        txtFloorPlan.Text = odbcDR.GetString(2);
                    }
                    else
                        fLockPass = (int)odbcDR.GetInt64(1);
                    odbcDR.Close();
                }
                else
                {
                    odbcDR.Close();
                    // There are no negative rows yet, so both lock rows are created unlocked.
                    // INSERT IGNORE skips any row whose key already exists. The fee rows are added
                    // later by fillFees.
                    odbcCmd.CommandText = "INSERT IGNORE INTO dbtix (wsectno, fpass) VALUES (-1,0),(-2,0)";
                    odbcCmd.ExecuteNonQuery();
                    fLockSeats = fLockPass = 0;
                }
                // Must run after both flags are known, because it decides what is shown from them.
                ShowHideLocked();
                fillFees();

                // Renders these boxes as HTML number inputs in the browser. The server still
                // receives their values as text.
                txtYouthAge.Attributes["type"] = "number";
                txtYouthFee.Attributes["type"] = "number";
                txtAdultFee.Attributes["type"] = "number";
                txtProFee.Attributes["type"] = "number";
            }
        }

        /// <summary>
        /// Hides the editing table of whatever is locked and flips the button captions. LockSeat
        /// and LockPkg compare against these exact caption strings on the next postback, so the
        /// text here and there must stay in step. The help placeholder shows whenever packages are
        /// locked.
        /// </summary>
        private void ShowHideLocked()
        {
            if (fLockSeats == 0)
            {
                tblSeating.Visible = true;
                btnLockSeat.Text = "Lock Seating";
            }
            else
            {
                tblSeating.Visible = false;
                btnLockSeat.Text = "Unlock Seating";
            }

            if (fLockPass == 0)
            {
                tblPackage.Visible = true;
                btnLockPkg.Text = "Lock Packages";
            }
            else
            {
                tblPackage.Visible = false;
                btnLockPkg.Text = "Unlock Packages";
            }
            lblHelp.Visible = !tblPackage.Visible;
        }

        protected void LockSeat(object source, EventArgs e)
        {
            OdbcCommand odbcC = new OdbcCommand("UPDATE dbtix SET fpass=", GetOpenCon());
            // The package flag is rebuilt from its caption, since the field was not kept from the
            // last request.
            fLockPass = (btnLockPkg.Text == "Lock Packages") ? 0 : 1;
            if (btnLockSeat.Text == "Lock Seating")
            {
                // Locking seating writes only the -1 row, so the package lock is untouched.
                odbcC.CommandText += "1 WHERE wsectno=-1";
                fLockSeats = 1;
            }
            else
            {
                // Unlocking seating sets fpass to 0 on every negative row. That also unlocks
                // packages, so packages never stay locked while seating is open.
                odbcC.CommandText += "0 WHERE wsectno<0";
                fLockSeats = fLockPass = 0;
            }
            odbcC.ExecuteNonQuery();
            ShowHideLocked();
        }

        protected void LockPkg(object source, EventArgs e)
        {
            OdbcCommand odbcC = new OdbcCommand("UPDATE dbtix SET fpass=", GetOpenCon());
            fLockSeats = (btnLockSeat.Text == "Lock Seating") ? 0 : 1;
            if (btnLockPkg.Text == "Lock Packages")
            {
                // Locking packages writes 1 to every negative row, which locks seating as well.
                odbcC.CommandText += "1 WHERE wsectno<0";
                fLockSeats = fLockPass = 1;
            }
            else
            {
                // Unlocking packages clears only the -2 row, so seating keeps whatever lock it
                // had.
                odbcC.CommandText += "0 WHERE wsectno=-2";
                fLockPass = 0;
            }
            odbcC.ExecuteNonQuery();
            ShowHideLocked();
        }

        /// <summary>
        /// Fills the package seat dropdown with each distinct section label from the seat rows
        /// (wsectno &gt; 0). CreateSeating calls it so new labels show up at once.
        /// </summary>
        private void FillSeatList()
        {
            OdbcCommand odbcC = new OdbcCommand("SELECT DISTINCT szSectId FROM dbtix where wsectno>0 ORDER BY szSectId", GetOpenCon());
            OdbcDataReader odbcDR = odbcC.ExecuteReader();
            lstPkgSeat.Items.Clear();
            while (odbcDR.Read())
            {
                lstPkgSeat.Items.Add(odbcDR.GetString(0));
            }
            odbcDR.Close();
        }
        #region "Datagrid crap"

        protected void ClearAll(object source, System.EventArgs e)
        {
            // Removes every seat and package row but keeps the lock rows and fee rows, which have
            // negative wsectno.
            OdbcCommand odbcC = new OdbcCommand("DELETE FROM dbtix WHERE wsectno>=0", GetOpenCon());
            odbcC.ExecuteNonQuery();
            DGSeats.DataBind();
            DGPackage.DataBind();
        }

        protected void ClearPkg(object source, System.EventArgs e)
        {
            OdbcCommand odbcC = new OdbcCommand("DELETE FROM dbtix WHERE wsectno=0", GetOpenCon());
            odbcC.ExecuteNonQuery();
            DGPackage.DataBind();
        }

        /// <summary>
        /// Validation messages are joined into the hidden szMsg field. Any message stops the
        /// insert.
        /// </summary>
        protected void CreateSeating(Object source, EventArgs e)
        {
            szMsg.Value = "";
            try
            {
                int.Parse(txtCSects.Text);
            }
            catch
            {
                szMsg.Value += "Sections must be numeric";
            }

            try
            {
                int.Parse(txtCSeats.Text);
            }
            catch 
            {
                szMsg.Value += "Count of Seats must be numeric";
            }

            if (txtSeatLbl.Text.CompareTo("") == 0)
              szMsg.Value += "Seat Description must be entered";
            if (szMsg.Value.Length > 0)             //Don't do anything if there was an error
                return;

            OdbcCommand odbcC = new OdbcCommand("", GetOpenCon());
            string szSQL = "INSERT IGNORE INTO dbtix (szsectid, cseat, cavail, szsession, wsectno) VALUES (?,?,?,?,?)";
            // With four sessions the list holds five items ("All" plus four). "All" gives first=1
            // and last=4, while picking index 2 gives session 2 only.
            int first = 1, last = lstSeatSes.Items.Count - 1;
            if (lstSeatSes.SelectedIndex != 0)
                first = last = lstSeatSes.SelectedIndex;
            for (int s = first; s <= last; s++)
            {
                // Inserts one row per section per session. wsectno runs from 1 to the section
                // count, and the seat count fills both cseat and cavail so every seat starts out
                // available. For example, 3 sections across 4 sessions make 12 inserts. Rows whose
                // key already exists are skipped by INSERT IGNORE.
                for (int i = 1; i <= int.Parse(txtCSects.Text); i++)
                {
                    odbcC.CommandText = szSQL;
                    AddArgs(odbcC, new object[] { txtSeatLbl.Text, txtCSeats.Text, txtCSeats.Text, s + "", i + "" });
                    odbcC.ExecuteNonQuery();
                }
            }
            // Rebinds the grid and refreshes the package seat list so the new sections appear.
            DGSeats.DataBind();
            FillSeatList();
        }

        protected void CreatePackage(Object source, EventArgs e)
        {
            string[] rgszErr =
            {
                "Hotel Nights must be numeric",
                "Price must be numeric",
                "Ticket Description must be entered",
                "Seating must be created and selected"
            };
            bool fErr = false;

            szMsg.Value = "";
            try
            {
                int.Parse(txtCHotel.Text);
            }
            catch
            {
                szMsg.Value += rgszErr[0];
                fErr = true;
            }

            try
            {
                int.Parse(txtPkgCost.Text);
            }
            catch 
            {
                szMsg.Value += rgszErr[1];
                fErr = true;
            }

            if (txtPkgDesc.Text.Length == 0)
            {
                szMsg.Value += rgszErr[2];
                fErr = true;
            }
            // Unlike the checks above, this message replaces szMsg instead of being appended to
            // it.
            if (lstPkgSeat.Items.Count == 0 || lstPkgSeat.SelectedIndex < 0)
            {
                szMsg.Value = rgszErr[3];
                fErr = true;
            }
            if (fErr)             //Don't do anything if there was an error
                return;

            OdbcCommand odbcC = new OdbcCommand("", GetOpenCon());

            // Insert
            string szSes = "";

            // Bit 1 is always set for a package. Am, Spec and Pro add 2, 4 and 8. For example, Am
            // plus Pro gives 1|2|8 = 11.
            int fpass = 1;
            if (chkPkgAm.Checked) fpass |= 2;
            if (chkPkgSpec.Checked) fpass |= 4;
            if (chkPkgPro.Checked) fpass |= 8;

            // Selected indices become 1-based session numbers, so indices 0 and 2 give "1,3" once
            // the trailing comma is trimmed. This list has no "All" entry, so index+1 matches the
            // numbering CreateSeating uses. An empty selection stores "".
            int[] li = lstPkgSes.GetSelectedIndices();
            for (int i = 0; i < li.Length; i++)
                szSes += (li[i] + 1) + ",";
            szSes = szSes.Trim(new char[] { ',' });
            string szSQL = "INSERT IGNORE INTO dbtix (szpackage, szsession, szsectid, croom, fdbl, wcost, szreq, fpass) VALUES (?,?,?,?,?,?,?,?)";
            odbcC.CommandText = szSQL;
            // The values follow the column list in order. The double-room flag is sent as "1" or
            // "0".
            AddArgs(odbcC, new object[] {
                                txtPkgDesc.Text,
                                szSes,
                                lstPkgSeat.SelectedItem.Text,
                                txtCHotel.Text,
                                ((chkHotelDbl.Checked) ? 1 : 0) + "",
                                txtPkgCost.Text,
                                txtPkgRqd.Text,
                                fpass });
            odbcC.ExecuteNonQuery();

            DGPackage.DataBind();
        }

        /// <summary>
        /// Gives each data row's delete link a browser confirm naming the package. Returning false
        /// from confirm stops the postback. JavaScriptStringEncode escapes quotes in the name so
        /// they stay inside the script string.
        /// </summary>
        protected void DGPkgDataBound(Object source, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
                if (e.Row.FindControl("DelButton") != null)
                    (e.Row.FindControl("DelButton") as LinkButton).
                      Attributes.Add("onclick", "javascript:return confirm('Are you sure you want to delete this record: \\r\\n" +
                       HttpUtility.JavaScriptStringEncode(Convert.ToString(DataBinder.Eval(e.Row.DataItem, "szPackage"))) + "')");
        }

        protected void DGSeatDataBound(Object source, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
                if (e.Row.FindControl("DelButton") != null)
                    (e.Row.FindControl("DelButton") as LinkButton).
                      Attributes.Add("onclick", "javascript:return confirm('Are you sure you want to delete this record: \\r\\n" +
                       HttpUtility.JavaScriptStringEncode(Convert.ToString(DataBinder.Eval(e.Row.DataItem, "szSectId"))) + "')");
        }

        /// <summary>
        /// Values are read by position: NewValues holds section id, cseat and cavail, and OldValues
        /// holds section id, wsectno and szsession. A null or empty new id queues nothing, so
        /// DSSeatsUpdating runs no SQL.
        /// </summary>
        protected void DGSeatsUpdating(object sender, GridViewUpdateEventArgs e)
        {
            if (e.NewValues[0] == null || e.NewValues[0].ToString().CompareTo("") == 0)     //Disallow no key.
                return;

            string oldS = "";
            if (e.OldValues[0] != null)
                oldS = e.OldValues[0].ToString();

            // A changed id renames that label on every row that has it, across all sections and
            // sessions. Count edits made in the same save are not applied.
            if (e.NewValues[0].ToString().CompareTo(oldS) != 0)
            {
                szCmdUpd = "UPDATE dbtix SET " +
                    "  szSectId=? " +
                    "WHERE szSectId=?";
                rgUpdArgs = new object[] { e.NewValues[0].ToString(), oldS };
                return;
            }

            // With the id unchanged, only this section-and-session row gets new counts. Missing
            // counts become "0".
            szCmdUpd = "UPDATE dbtix SET " +
                    "  cseat=?" +
                    ", cavail=?" +
                    "  WHERE szSectId=?" +
                    " AND wsectno=?" +
                    "  AND szsession=?";
            rgUpdArgs = new object[] {
                    (e.NewValues[1] == null) ? "0" : e.NewValues[1].ToString(),
                    (e.NewValues[2] == null) ? "0" : e.NewValues[2].ToString(),
                    (e.OldValues[0] == null) ? "" : e.OldValues[0].ToString(),
                    e.OldValues[1].ToString(),
                    e.OldValues[2].ToString() };
        }

        /// <summary>
        /// Runs the queued update. Unlike the delete handlers it leaves e.Cancel unset, so the data
        /// source's own update is not stopped here.
        /// </summary>
        protected void DSSeatsUpdating(Object source, SqlDataSourceCommandEventArgs e)
        {
            if (szCmdUpd != "")
            {
                OdbcCommand odbcC = new OdbcCommand(szCmdUpd, GetOpenCon());
                AddArgs(odbcC, rgUpdArgs);
                odbcC.ExecuteNonQuery();
            }
        }

        protected void DGSeatsDeleting(Object source, GridViewDeleteEventArgs e)
        {
            szCmdDel = "DELETE FROM dbtix WHERE " +
                    "  szSectId=?" +
                    " AND wsectno=?" +
                    "  AND szsession=?";
            // Keys are section id, wsectno and session, read from e.Values by position.
            rgDelArgs = new object[] {
                    (e.Values[0] == null) ? "" : e.Values[0].ToString(),
                    (e.Values[1] == null) ? "0" : e.Values[1].ToString(),
                    (e.Values[2] == null) ? "" : e.Values[2].ToString() };

            //Do NOT let it delete - just let it set values
        }

        /// <summary>
        /// Runs the queued delete, then cancels so the data source does not run its own delete
        /// command.
        /// </summary>
        protected void DSSeatsDeleting(Object source, SqlDataSourceCommandEventArgs e)
        {
            if (szCmdDel != "")
            {
                OdbcCommand odbcC = new OdbcCommand(szCmdDel, GetOpenCon());
                AddArgs(odbcC, rgDelArgs);
                odbcC.ExecuteNonQuery();
            }
            e.Cancel = true;
        }

        /// <summary>
        /// NewValues by position: 0 package, 1 croom, 2 double flag, 3 wcost, 4 cseat, 5 cavail, 6
        /// Spec, 7 Am, 8 Pro, 9 wsort, 10 szreq. OldValues 0 to 2 are package, section and session.
        /// Only a null name is rejected here; an empty one passes.
        /// </summary>
        protected void DGPackageUpdating(object sender, GridViewUpdateEventArgs e)
        {
            if (e.NewValues[0] == null)     //Disallow no key.
                return;

            // Handle primary key update
            string oldS = "";
            if (e.OldValues[0] != null)
                oldS = e.OldValues[0].ToString();

            // A changed name renames every row carrying the old package name. Any other edits in
            // the same save are not applied.
            if (e.NewValues[0].ToString().CompareTo(oldS) != 0)
            {
                szCmdUpd = "UPDATE dbtix SET " +
                    "  szPackage=? " +
                    "WHERE szPackage=?";
                rgUpdArgs = new object[] { e.NewValues[0].ToString(), oldS };
                return;
            }

            // Normal update
            int fpass = 1;
            // Uses the same bits as CreatePackage: Spec is 4, Am is 2 and Pro is 8, with 1 always
            // set.
            if (e.NewValues[6].Equals(true)) fpass |= 4;
            if (e.NewValues[7].Equals(true)) fpass |= 2;
            if (e.NewValues[8].Equals(true)) fpass |= 8;

            szCmdUpd = "UPDATE dbtix SET ";
            szCmdUpd += "  croom=?";
            // The double flag and fpass are computed integers, so they are written straight into
            // the SQL. Every user-typed value goes through a ? marker.
            szCmdUpd += ", fDbl=" + ((e.NewValues[2].Equals(true)) ? 1 : 0);
            szCmdUpd += ", wcost=?";
            szCmdUpd += ", cseat=?";
            szCmdUpd += ", cavail=?";
            szCmdUpd += ", fPass=" + fpass;
            szCmdUpd += ", wsort=?";
            szCmdUpd += ", szreq=?";
            szCmdUpd += " WHERE szPackage=?";
            szCmdUpd += " AND szsectid=?";
            szCmdUpd += " AND szsession=?";
            // szreq is cut to its first 25 characters, so 30 typed characters keep only 25. A
            // missing szreq becomes "" and missing numbers become "0".
            rgUpdArgs = new object[] {
                (e.NewValues[1] == null) ? "0" : e.NewValues[1].ToString(),
                (e.NewValues[3] == null) ? "0" : e.NewValues[3].ToString(),
                (e.NewValues[4] == null) ? "0" : e.NewValues[4].ToString(),
                (e.NewValues[5] == null) ? "0" : e.NewValues[5].ToString(),
                (e.NewValues[9] == null) ? "0" : e.NewValues[9].ToString(),
                (e.NewValues[10] == null) ? "" : e.NewValues[10].ToString().Substring(0, Math.Min(e.NewValues[10].ToString().Length, 25)),
                e.OldValues[0].ToString(),
                e.OldValues[1].ToString(),
                e.OldValues[2].ToString() };
        }

        protected void DSPackageUpdating(Object source, SqlDataSourceCommandEventArgs e)
        {
            if (szCmdUpd != "")
            {
                OdbcCommand odbcC = new OdbcCommand(szCmdUpd, GetOpenCon());
                AddArgs(odbcC, rgUpdArgs);
                odbcC.ExecuteNonQuery();
            }
        }

        protected void DGPackageDeleting(object sender, GridViewDeleteEventArgs e)
        {
            szCmdDel = "DELETE FROM dbtix WHERE " +
                    "  szPackage=?" +
                    " AND szSectId=?" +
                    "  AND szsession=?";
            rgDelArgs = new object[] {
                    (e.Values[0] == null) ? "" : e.Values[0].ToString(),
                    (e.Values[1] == null) ? "0" : e.Values[1].ToString(),
                    (e.Values[2] == null) ? "" : e.Values[2].ToString() };

            //Do NOT let it delete - just let it set values
        }

        /// <summary>
        /// Like DSSeatsDeleting, this runs the queued delete and then cancels the data source's own
        /// delete.
        /// </summary>
        protected void DSPackageDeleting(Object source, SqlDataSourceCommandEventArgs e)
        {
            if (szCmdDel != "")
            {
                OdbcCommand odbcC = new OdbcCommand(szCmdDel, GetOpenCon());
                AddArgs(odbcC, rgDelArgs);
                odbcC.ExecuteNonQuery();
            }
            e.Cancel = true;
        }
        #endregion

        /// <summary>
        /// Loads the three fee rows, -3 for Youth, -4 for Adult and -5 for Pro. szPackage holds the
        /// description, wcost the fee and wsort the youth age. Defaults are inserted only when none
        /// of the rows exist. If just some are present, the missing tiers' boxes stay blank.
        /// </summary>
        protected void fillFees()
        {
            string szSQL = "SELECT wSectNo, wcost, wsort, szPackage FROM dbtix WHERE wsectno<-2 and wsectno>-6 ORDER BY wsectno";
            OdbcCommand odbcC = new OdbcCommand(szSQL, GetOpenCon());
            OdbcDataReader odbcDR = odbcC.ExecuteReader();
            if (!odbcDR.HasRows)
            {
                odbcDR.Close();
                odbcC.CommandText = "INSERT INTO dbtix (szSectId, wsectno, szPackage, wcost, wsort) " +
                    "VALUES ('Youth',-3,'',0,18),('Adult',-4,'',0,18),('Pro',-5,'',0,18)";
                odbcC.ExecuteNonQuery();
                odbcC.CommandText = szSQL;
                // Reads again so the loop below sees the rows just inserted.
                odbcDR = odbcC.ExecuteReader();
            }

            while (odbcDR.Read())
            {
                int sec = odbcDR.GetInt32(0);
                int fee = odbcDR.GetInt32(1);
                // wsort is read for every tier, but only the youth row's value is shown.
                int age = odbcDR.GetInt32(2);
                switch (sec)
                {
                    case -3:        // Youth
                        txtYouthAge.Text = age + "";
                        txtYouthFee.Text = fee + "";
                        txtYouthDesc.Text = odbcDR.GetString(3);
                        break;
                    case -4:        // Adult
                        txtAdultFee.Text = fee + "";
                        txtAdultDesc.Text = odbcDR.GetString(3);
                        break;
                    case -5:        // Pro
                        txtProFee.Text = fee + "";
                        txtProDesc.Text = odbcDR.GetString(3);
                        break;
                }
            }
            odbcDR.Close();
        }

        /// <summary>
        /// Writes each tier's description, fee and age back to its row. All three rows get
        /// txtYouthAge as wsort. The values go in as typed text with no numeric check here, and
        /// AddArgs clears the previous tier's parameters before each statement.
        /// </summary>
        protected void btnCompFee_Click1(object sender, EventArgs e)
        {
            OdbcCommand odbcC = new OdbcCommand("", GetOpenCon());
            odbcC.CommandText = "UPDATE dbtix SET szPackage=?, wcost=?, wsort=?" + 
                " WHERE wsectno=-3";
            AddArgs(odbcC, new object[] { txtYouthDesc.Text, txtYouthFee.Text, txtYouthAge.Text });
            odbcC.ExecuteNonQuery();

            odbcC.CommandText = "UPDATE dbtix SET szPackage=?, wcost=?, wsort=?" +
                " WHERE wsectno=-4";
            AddArgs(odbcC, new object[] { txtAdultDesc.Text, txtAdultFee.Text, txtYouthAge.Text });
            odbcC.ExecuteNonQuery();


            odbcC.CommandText = "UPDATE dbtix SET szPackage=?, wcost=?, wsort=?" + 
                " WHERE wsectno=-5";
            AddArgs(odbcC, new object[] { txtProDesc.Text, txtProFee.Text, txtYouthAge.Text });
            odbcC.ExecuteNonQuery();
        }
    }
}
