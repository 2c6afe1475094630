using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.Odbc;

namespace Onsite_Server.Schedule
{ 
	public partial class _default : System.Web.UI.Page
	{
        private OdbcConnection odbcCon;
        private uint[] rgsty = new uint[12]; // 12 is the max number of dances- actually one less
        private objHeat[] listHeat;
        // value captured during list fill
        private int m_cHeats;
        private int m_ordStart;
        private int m_cHeatTot;
        private int csty;

        // Prevent closed connections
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
                    // A connection that fails to open sends the user back to the start page.
                    Response.Redirect("../default.aspx");
                }
            }

            return odbcCon;
        }
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }
        protected void Page_Load(object sender, EventArgs e)
		{
            // The scheduling controls are hidden while the event is locked.
            Scheduling.Visible = !Global.fLock();
            LockBtnDiv.Visible = false;
        }

        protected void LockSched(object sender, EventArgs e)
        {
            // Lock process can be very slow, so just reload page iwith no error checking after calling it
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
            Global.SetCCouples("");
            // Locking copies each heat's current time into llocktime.
            odbcComm.CommandText = "UPDATE dbheat SET llocktime=ltime";
            odbcComm.ExecuteNonQuery();

            // Sets the maintenance-lock bit. Unlock clears it by AND-ing with the complement.
            odbcComm.CommandText = "UPDATE _pelvito.gdbevent SET fFlags=fFlags|" + (uint)fWebState.fLock + " where szid=?";
            odbcComm.Parameters.AddWithValue("szid", Global.szEvt());
            odbcComm.ExecuteNonQuery();

            Response.Cookies.Clear();
            Request.Cookies.Clear();
            Response.Redirect("/default.aspx");

            // Now if everything is good, do almost everything else after base page has loaded. Might have nothing to do if we already recycled once
            System.Threading.Thread newThread = new System.Threading.Thread(Global.DoRecycle);
            newThread.Start();
        }

        protected void UnlockSched(object sender, EventArgs e)
        {
            // Lock process can be very slow, so just reload page iwith no error checking after calling it
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
            odbcComm.CommandText = "UPDATE _pelvito.gdbevent SET fFlags=fFlags&" + ~(uint)fWebState.fLock + " where szid=?";
            odbcComm.Parameters.AddWithValue("szid", odbcComm.Connection.Database);
            odbcComm.ExecuteNonQuery();
            odbcComm.Parameters.Clear();

            // Unlocking zeroes every heat's lock time.
            odbcComm.CommandText = "UPDATE dbheat SET llockTime=0";
            odbcComm.ExecuteNonQuery();

            Response.Cookies.Clear();
            Request.Cookies.Clear();
            Response.Redirect("/default.aspx");
        }

        protected void SaveSettings(object sender, EventArgs e)
        {
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
            odbcComm.CommandText = "UPDATE dbheat SET ";
            odbcComm.CommandText += "stime=?, ";
            odbcComm.CommandText += "etime=?, ";
            odbcComm.CommandText += "wcsecadj=?, ";
            odbcComm.CommandText += "iround=?, ";
            odbcComm.CommandText += "crounds=?, ";
            odbcComm.CommandText += "wpkgDisc=? ";
            odbcComm.CommandText += "WHERE uidheat=?";
            odbcComm.Parameters.AddWithValue("stime", txtSingle.Text);
            odbcComm.Parameters.AddWithValue("etime", txtMulti.Text);
            odbcComm.Parameters.AddWithValue("wcsecadj", txtSolo.Text);
            odbcComm.Parameters.AddWithValue("iround", txtGrp.Text);
            odbcComm.Parameters.AddWithValue("crounds", txtHeat.Text);
            odbcComm.Parameters.AddWithValue("wpkgDisc", txtCFloor.Text);
            odbcComm.Parameters.AddWithValue("uidheat", iCurSes.Value);
            Global.ExecuteNonQuery(odbcComm);

            try
            {
                // Called with a null sender from the grouping buttons. The cast then throws, and
                // the catch skips the focus move.
                switch (((TextBox)sender).ID)
                {
                    case "txtSingle": SetFocus("txtMulti"); break;
                    case "txtMulti": SetFocus("txtSolo"); break;
                    case "txtSolo": SetFocus("txtHeat"); break;
                    case "txtHeat": SetFocus("txtGrp"); break;
                    case "txtGrp": SetFocus("txtCFloor"); break;
                    case "txtCFloor": SetFocus("txtSingle"); break;
                }
            }
            catch { }
        }

		/* Common Method to fill the list*/
		private string FillList(bool fSingle, int iOpt)
		{
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
			OdbcDataReader myReader = null;
			string szMsg = "";
            string szSingle = " AND uidheat&0xFF<0x80 ";

            if (fSingle)
                szSingle = " AND uidheat&" + (uint)0x8E + "!=0 AND uidheat&0xFF<0x80 ";
            m_cHeats = 0;
            // heatIdCur is hex text, and a non-hex value throws here.
            long heatId = long.Parse(heatIdCur.Value, System.Globalization.NumberStyles.HexNumber); // expect this in the value
            // An id between ID_BLOCK_HEAT and ID_GROUPED_HEAT names a whole block (segment).
            // Otherwise the selection held in szSelHeat is used.
            if (heatId > idRange.Breaks && heatId < idRange.Segments)
			{
                odbcComm.CommandText = "SELECT count(*) FROM dbheat WHERE frun=1 AND wsegment=" + heatId + " AND uidheat >" + idRange.Rounds + szSingle;
				// Both counts are taken before the list is read, and they size listHeat.
				m_cHeatTot = m_cHeats = int.Parse(odbcComm.ExecuteScalar().ToString());

                odbcComm.CommandText = "SELECT min(wcurord) FROM dbheat WHERE frun=1 AND wsegment=" + heatId + " AND uidheat >" + idRange.Rounds;
                m_ordStart = int.Parse(odbcComm.ExecuteScalar().ToString());
                string szOrd = "wcurord";

                // Any option above 0 scores heats in etime by entry counts and then sorts on that
                // score. Option 0 keeps the current order.
                if (iOpt > 0)
				{
                    odbcComm.CommandText = "UPDATE dbheat SET eTime=0 where uidheat>" + idRange.Rounds;
                    odbcComm.ExecuteNonQuery();

                    odbcComm.CommandText = "DROP TABLE IF EXISTS EntCount";
					odbcComm.ExecuteNonQuery();

                    odbcComm.CommandText = "CREATE Temporary TABLE EntCount (lidl INTEGER UNSIGNED NOT NULL DEFAULT 0, lidf INTEGER UNSIGNED NOT NULL DEFAULT 0, cent INTEGER UNSIGNED NOT NULL DEFAULT 0)";
					odbcComm.ExecuteNonQuery();

					if (iOpt == 1)  // Couple order
					{
                        // Scores each lead/follow pair by how many entries it has in the block,
                        // keeping the top 20.
                        odbcComm.CommandText = "INSERT INTO EntCount SELECT lidlead, lidfollow, count(*) as cEntry from dbentry, dbheat where (uidht=uidheat AND wsegment=" + heatId + ") group by lidlead, lidfollow order by cEntry desc limit 20";
						odbcComm.ExecuteNonQuery();

                        odbcComm.CommandText = "UPDATE dbheat, dbentry, EntCount SET eTime=eTime+cEnt WHERE uidheat=uidht AND (lidlead=lidl AND lidfollow=lidf) AND wsegment=" + heatId + szSingle;
						odbcComm.ExecuteNonQuery();

						odbcComm.CommandText = "SELECT concat(his.szlast,' & ', her.szlast, ' - ', cent) FROM EntCount, dbcomp as his, dbcomp as her WHERE lidl=his.lidno AND lidf=her.lidno ORDER BY cent DESC limit 3";
                        myReader = odbcComm.ExecuteReader();
						while (myReader.Read())
						{
							szMsg += myReader.GetString(0) + "\n";
						}
						myReader.Close();
						if (szMsg.Length > 0)
							szMsg = "Top 3 couples in block\n" + szMsg;
					}
					else if (iOpt == 2) // Competitor Order
					{
                        odbcComm.CommandText = "SELECT uidheat&0xFF FROM dbheat WHERE frun=1 AND wsegment=" + heatId + " AND uidheat >" + idRange.Rounds + " ORDER BY wcurord LIMIT 1";
						try 
						{
                            int.Parse(odbcComm.ExecuteScalar().ToString());
						} catch { }

                        // Leaders and followers are counted separately into the same table, using
                        // lidf=0 as a marker.
                        odbcComm.CommandText = "INSERT INTO EntCount SELECT lidlead, 0, count(*) as cEntry from dbentry, dbheat where (uidht=uidheat AND wsegment=" + heatId + ") group by lidlead order by cEntry desc limit 20";
						odbcComm.ExecuteNonQuery();
                        odbcComm.CommandText = "INSERT INTO EntCount SELECT lidfollow, 0, count(*) as cEntry from dbentry, dbheat where (uidht=uidheat AND wsegment=" + heatId + ") group by lidfollow order by cEntry desc limit 20";
						odbcComm.ExecuteNonQuery();

						odbcComm.CommandText = "ALTER TABLE EntCount ORDER BY cent";
						odbcComm.ExecuteNonQuery();
						
                        odbcComm.CommandText = "UPDATE dbheat, dbentry, EntCount SET eTime=eTime+cEnt WHERE uidheat=uidht AND lidlead=lidl AND wsegment=" + heatId + szSingle;
						odbcComm.ExecuteNonQuery();
                        odbcComm.CommandText = "UPDATE dbheat, dbentry, EntCount SET eTime=eTime+cEnt WHERE uidheat=uidht AND lidfollow=lidl AND wsegment=" + heatId + szSingle;
						odbcComm.ExecuteNonQuery();
						odbcComm.CommandText = "SELECT concat(szlast,' - ', cent) FROM EntCount, dbcomp WHERE lidl=lidno OR lidf=lidno ORDER BY cent DESC limit 3";
                        myReader = odbcComm.ExecuteReader();
						while (myReader.Read())
						{
							szMsg += myReader.GetString(0) + "\n";
						}
						myReader.Close();
						if (szMsg.Length > 0)
							szMsg = "Top 3 competitors in block\n" + szMsg;


					}
                    // Phase 4 modify szOrd to get heats in proper order in
                    // the frmSch dataset for safety  (does not appear to change order)
                    szOrd = "uidheat&0xFF, etime desc, wcurord";
					odbcComm.CommandText = "DROP TABLE IF EXISTS EntCount";
					odbcComm.ExecuteNonQuery();

					if (iOpt == 3) //Block by Dance
						szOrd = "uidgroup, uidheat&0xFFFFFF00";
					else if (iOpt == 4)
						szOrd = "uidgroup, wccouples asc, uidheat&0xFFFFFF00";
                }
                odbcComm.CommandText = "SELECT cast(uidheat as unsigned), uidgroup, wccouples, wcurord, szDances FROM dbheat WHERE frun=1 AND wsegment=" + heatId + " AND uidheat >" + idRange.Rounds + szSingle + " ORDER BY " + szOrd;
			}
            // Selected rows only
            else if (szSelHeat.Value.Length > 3)
			{ 
				// convert to array
				string[] rgHeats=szSelHeat.Value.Split(new char[] {'x'});
				// The entry count is the number of 'x' separators. For example, "x1A,x2B," splits
				// into 3 parts, giving 2 heats.
				m_cHeatTot = m_cHeats = rgHeats.Length-1;
                // Keeps only hex digits, 'x' and commas before the text is placed in the IN list.
                string szHeats = new string(szSelHeat.Value.Where(c => Uri.IsHexDigit(c) || c == 'x' || c == 'X' || c == ',').ToArray()).Trim(new char[] { ',' });
                odbcComm.CommandText = "SELECT min(wcurord) FROM dbheat WHERE frun=1 AND uidheat in (" + szHeats + ") AND uidheat >" + idRange.Rounds;
                m_ordStart = int.Parse(odbcComm.ExecuteScalar().ToString());
                if (fSingle)
                    odbcComm.CommandText = "SELECT cast(uidheat as unsigned), 0, wccouples, wcurord, szDances FROM dbheat WHERE frun=1 AND uidheat in (" + szHeats + ") AND uidheat >" + idRange.Rounds + szSingle +" ORDER BY uidheat&0xFF";
                else
                    odbcComm.CommandText = "SELECT cast(uidheat as unsigned), uidgroup, wccouples, wcurord, szDances FROM dbheat WHERE frun=1 AND uidheat in (" + szHeats + ") AND uidheat >" + idRange.Rounds + szSingle + " ORDER BY wcurord";
            }

            // Open the reader
			listHeat = new objHeat[m_cHeats];
            // With no heats, the reader is never opened and listHeat stays empty.
            if (m_cHeats == 0)
                return "";

            myReader = odbcComm.ExecuteReader();
			int iHeat = 0;

			while (myReader.Read()) 
			{
                listHeat[iHeat] = new objHeat();
                listHeat[iHeat].uidheat = (ulong)myReader.GetDecimal(0);
                listHeat[iHeat].uidgroup = (uint)myReader.GetInt32(1);
                listHeat[iHeat].cCouples = (uint)myReader.GetInt32(2);
                listHeat[iHeat].wcurord = (uint)myReader.GetInt32(3);
                listHeat[iHeat].szDances = myReader.GetString(4);
				iHeat++;
			}
			// Reset to the rows actually read, which may be fewer than counted.
			m_cHeats = iHeat;
			Array.Resize(ref listHeat, iHeat);
			return szMsg;
		}

        /// <summary>
        /// Marks every dance-type sibling of the heat as grouped in listHeat only, so the outer
        /// loops skip them. The database rows are updated separately by the caller.
        /// </summary>
        protected void SetGroup(ulong uidheat)
        {
            // The low byte of uidheat holds the dance type, so clearing it gives the id shared by
            // every dance-type version of one heat. For example, 0x1234_05 becomes 0x1234_00, and
            // OR-ing in rgsty[iSty] then rebuilds each sibling's id.
            uidheat = (uidheat & 0xFFFFFFFFFFFFFF00); // dance type needs to be masked
            for (int iSty=0; iSty<csty; iSty++)
            {
                for (int iHeat = 0; iHeat < listHeat.Length; iHeat++)
                {
                    if (listHeat[iHeat].uidheat == (uidheat | rgsty[iSty]))
                        listHeat[iHeat].uidgroup = 1;
                }
            }
        }
        protected void BestGroup(object sender, EventArgs e)
        {
            if (Global.fLock())
                return;
            SaveSettings(null, null); // in case they forgot to checkin the value in the box
            Global.SetCCouples(iCurSes.Value);

			string szMsg = FillList(true, 2);
			if (m_cHeats == 0)
				return;

            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
			csty = 0;

            int iSes = int.Parse(iCurSes.Value);
            uint iGrp = 0;
            uint iRound = 1;
            string query;
            try
            {
                // Prefixing "0" makes an empty box parse as 0, which then fails the range check
                // instead of throwing.
                iRound = (uint)int.Parse("0" + txtCFloor.Text);
                if (iRound < 1 || iRound > 7)
                {
                    szAlert.Value = "Count of Floors must be BETWEEN 0 and 8";
                    txtCFloor.Text = "1";
                }
            }
			catch 
			{
                szAlert.Value = "Count of Floors must be BETWEEN 0 and 8 " + m_cHeats;
                txtCFloor.Text = "1";
			}
            // Any range or parse error above stops the regroup before the database is touched.
            if (szAlert.Value.Length > 0)
                return;


            // This is the div used  to determine vote split - Global ROunds setting){
            odbcComm.CommandText = "SELECT iround FROM dbheat WHERE uidheat=" + iSes;
            uint maxDancers = (uint)int.Parse(odbcComm.ExecuteScalar().ToString());
            // Total couples allowed in one group across all floors. For example, 6 per floor with
            // 3 floors gives 18.
            uint MaxInGroup = maxDancers * iRound;

            // This is g over global rounds < 8
            uint MaxHeatsInGroup = iRound * 7;   // the max number of heats that can be grouped

            // This is s completely different use for rounds.  it is the most number of rounds being couned on a floor 
            // It should probably be assigned to a different variable... but i use the seats sum willy nilly

            odbcComm.CommandText = "SELECT MAX(uidgroup+1) FROM dbheat WHERE uidgroup<65535";
            // New group ids start after the highest id in use, and never below 255.
            iGrp = uint.Parse(odbcComm.ExecuteScalar().ToString());
            if (iGrp < 255)
                iGrp = 255; // HAX - due to MANY ways groupings get done, some assumptions are made about what type of competitor  groupings are

            // IMPORTANT - Default new columns to optioned values whenever we regroup
            odbcComm.CommandText = "UPDATE dbheat SET frotate=0, llocktime=0, wcurord=wcurord+" + (m_cHeats + 20) + " WHERE uidheat>255 AND wcurord>" + m_ordStart + " AND wdefses=" + iSes;
            odbcComm.ExecuteNonQuery();

            // Phase 4 - Mask Row order with bit fields
            // assume <= 3 types at first.

            rgsty[csty++] = (uint)listHeat[0].uidheat & 0xFF; // Save the first type
            // Based on the limitation of dbheat in/index.aspx, we will allow a maximum of 15 single sty
            for (int iHeat = 0; iHeat < m_cHeats; iHeat++)
            {
                uint sty = (uint)listHeat[iHeat].uidheat;
				if (rgsty[csty-1] != (sty & 0xFF))
				{
                    rgsty[csty++] = (sty & 0xFF);
                    if (csty > 15)
                    {
                        szAlert.Value = "Too many single dance types in this block/selection";
						return;
                    }
                }
            }
            // Counts entry pairs that share any dancer in any role, leader or follower. A count of
            // 0 means the candidate heat has no dancer in common with the heats already in the
            // group, so they can run at the same time.
            query = "SELECT count(*) ";
            query += "FROM dbentry as xp1, dbentry as xp2 ";
            query += "WHERE (xp1.lidlead = xp2.lidlead OR xp1.lidfollow=xp2.lidfollow OR xp1.lidfollow = xp2.lidlead OR xp1.lidlead=xp2.lidfollow) AND ";

            try
			{
                for (int iHeat = 0; iHeat < m_cHeats; iHeat++)
				{
                    objHeat Heat = listHeat[iHeat];
					int iFH=iHeat+1;
					if (iFH >= m_cHeats)
						break;
                    objHeat FollowingHeat = listHeat[iFH];

					// Only heats of the first dance type start groups. The other types are grouped
					// through their siblings via rgsty.
					if (((uint)FollowingHeat.uidheat&0xFF) != rgsty[0])
						break;

					if (Heat.uidgroup != 0)
						continue;
					if (Heat.uidheat <= idRange.Rounds) // skip special heat values
						continue;

                    // Reserves csty+1 consecutive group ids. iGrp is used for the first dance type
                    // and iGrp+iOther for each other type, so siblings of one heat always land in
                    // parallel groups.
                    iGrp += (uint)(csty + 1);
                    string heatNumList = Heat.uidheat.ToString();
                    string[] heatNumListSty = new string[12];

					long lHeatCount=Heat.cCouples;
					// A heat that alone exceeds one floor's couple limit gets a group of its own.
					// It is flagged with llocktime=1 so that it is ungrouped again after
					// renumbering.
					if (lHeatCount > maxDancers)
					{
                        // Case of too many competitors - put them in their own group and move on
						// iGrp was incremented in the for loop so <=
						odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + iGrp + " WHERE uidgroup=0 AND uidheat=" + Heat.uidheat;
						odbcComm.ExecuteNonQuery();

						listHeat[iHeat].uidgroup=Heat.uidgroup=iGrp;
						for (int iOther = 1; iOther < csty; iOther++)
						{
							odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + (iGrp + iOther) + " WHERE uidgroup=0 AND  frun=1 AND uidheat=" + (Heat.uidheat & 0xFFFFFFFFFFFFFF00 | rgsty[iOther]);
							odbcComm.ExecuteNonQuery();
						}
                        SetGroup((uint)Heat.uidheat);
						continue;
					}

					// Starting here, we have a nonzero high, so look for the groupings
					// Note the order by at the end of the query.  Why is that needed?  The original file was doing
					// stytpe count is stored in the high byte of the uid.  It is used to count how many other
					// dance types to combine here:  The logic here is too complicated to unwind since it was
					// accomplished by the time I got here.  
					int cHeatMax = 1;
					for (; iFH < m_cHeats; iFH++)
					{
                        FollowingHeat = listHeat[iFH];
						// done with the check once the last of dance (for the type) is found 
						// it should be impossible to not find a better group if there is one, so the case fo 2 "leftovers" should never happen here for the last dance type
						if (((uint)FollowingHeat.uidheat&0xFF) != rgsty[0])
						{
							// Reaching the end of the first type with nothing merged leaves this
							// heat as a one-heat group rather than ungrouped.
							if (cHeatMax == 1 && Heat.uidgroup == 0 && FollowingHeat.uidgroup == 0)
							{
                                // 2 floors left - break them up to avoid extra preliminaries in newer group
								odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + iGrp + " WHERE uidheat=" + Heat.uidheat;
                                odbcComm.ExecuteNonQuery();
								listHeat[iHeat].uidgroup=Heat.uidgroup=iGrp;
								for (int iOther = 1; iOther < csty; iOther++)
								{
                                    odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + (iGrp+iOther) + " WHERE uidgroup=0 AND frun=1 AND uidheat=" + (Heat.uidheat & 0xFFFFFFFFFFFFFF00 | rgsty[iOther]);
                                    odbcComm.ExecuteNonQuery();
                                }
                                SetGroup((uint)Heat.uidheat);
                                break;
							}
							else break; // 3 more assume the other guy moved it
						}

						// Heats already taken by an earlier group, or too large for one floor, are
						// never merged here.
						if (FollowingHeat.uidgroup != 0) // this heat was to be grouped in earlier
							continue;
						uint N = FollowingHeat.cCouples;
						if (N > maxDancers)
							continue;
						if (((uint)FollowingHeat.uidheat&0xFF) != rgsty[0])
							continue;

						// grandfathered loop payload:  do if you made to hete
						if (cHeatMax < MaxHeatsInGroup && lHeatCount + N <= MaxInGroup)
						{
							odbcComm.CommandText = query + "xp1.uidht =" + FollowingHeat.uidheat + " AND xp2.uidht IN (" + heatNumList + ")";
							int cResult = (int)uint.Parse(odbcComm.ExecuteScalar().ToString());
							if (cResult == 0)
							{
								lHeatCount += N;
								cHeatMax++;
								if (Heat.uidgroup == 0)
								{
									listHeat[iHeat].uidgroup=Heat.uidgroup=iGrp;
									odbcComm.CommandText = "UPDATE dbheat SET fRotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + Heat.uidheat;
									odbcComm.ExecuteNonQuery();
								}
                                odbcComm.CommandText = "UPDATE dbheat SET frotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + FollowingHeat.uidheat;
								odbcComm.ExecuteNonQuery();

                                for (int iOther = 1; iOther < csty; iOther++)
                                {
                                    ulong other= FollowingHeat.uidheat & 0xFFFFFFFFFFFFFF00 | rgsty[iOther];
                                    ulong here = Heat.uidheat & 0xFFFFFFFFFFFFFF00 | rgsty[iOther];
                                    // Each dance type keeps its own list of grouped sibling ids.
                                    // The sibling conflict check runs against that list, so a
                                    // sibling is grouped only when it also shares no dancer.
                                    if (heatNumListSty[iOther] == null) heatNumListSty[iOther] = here.ToString();
                                    odbcComm.CommandText = query + "xp1.uidht =" + other + " AND xp2.uidht IN (" + heatNumListSty[iOther] + ")";
                                    int myResult = (int)uint.Parse(odbcComm.ExecuteScalar().ToString());
                                    if (myResult == 0)
                                    {
                                        odbcComm.CommandText = "UPDATE dbheat SET frotate=1, uidgroup=" + (iGrp + iOther) + " WHERE  uidheat=" + other;
                                        odbcComm.ExecuteNonQuery();

                                        odbcComm.CommandText = "UPDATE dbheat SET frotate=1, uidgroup=" + (iGrp + iOther) + " WHERE  uidheat=" + here;
                                        odbcComm.ExecuteNonQuery();
                                        heatNumListSty[iOther] += "," + other;
                                    }
                                }

                                SetGroup((uint)FollowingHeat.uidheat);
								SetGroup((uint)Heat.uidheat);

								// The in-memory uidgroup must match the database, or the follower
								// would be picked again later as the start of a new group.
								listHeat[iFH].uidgroup=FollowingHeat.uidgroup=iGrp;
								heatNumList += "," + FollowingHeat.uidheat; 
							}
						}
					} // end FollowsLoop - end seach for  followhers fter this group has started going after

				} // end group  came from this heat look
                // MySQL user variable @t1 numbers rows in the ORDER BY sequence. Starting at
                // m_ordStart, the first row gets m_ordStart+1.
                odbcComm.CommandText = "SET @t1:=" + m_ordStart;
                odbcComm.ExecuteNonQuery();

                odbcComm.CommandText = "UPDATE dbheat SET wcurord=(@t1:=(@t1+1)) WHERE frun!=0 AND frotate=1 AND wcurses=" + iSes + 
                    " order by  uidgroup, fflags&"+(uint)fheat.idFloor+", uidheat&0xFF000000, wccouples desc";
                odbcComm.ExecuteNonQuery();
                // HAX WORKAROUND LOCK MEANS DON't CHANGE GROUPING - Some groups that are too big are not under lock conditions the have to move into a group
                odbcComm.CommandText = "UPDATE dbheat SET uidgroup=0 WHERE llocktime=1 OR fRun=0";
                odbcComm.ExecuteNonQuery();	
			}
			catch (Exception ex)
			{
				Global.WriteSystemLog(ex);

			}
				// Do the Autofloors here to save a loop
			if (iRound > 1)
				AutoFloor(iRound, maxDancers);

            // Renumbers again after AutoFloor, because the floor bits in fflags are part of the
            // sort key.
            odbcComm.CommandText = "SET @t1:=" + m_ordStart;
            odbcComm.ExecuteNonQuery();
            odbcComm.CommandText = "UPDATE dbheat SET wcurord=(@t1:=(@t1+1)) WHERE frun!=0 AND frotate=1 AND wcurses=" + iSes +
                " order by  uidgroup, fflags&"+ (uint)fheat.idFloor+", uidheat&0xFF000000, wccouples desc";
            odbcComm.ExecuteNonQuery();

            // Clears the working flags and etime scores so the next regroup starts from zero.
            odbcComm.CommandText = "UPDATE dbheat SET frotate=0, llocktime=0, etime=0 WHERE uidheat>255";
			odbcComm.ExecuteNonQuery();


            // Not sure why this is needed here-
			odbcComm.CommandText = "UPDATE dbentry SET uidgp=uidht";
			odbcComm.ExecuteNonQuery();
			odbcComm.CommandText = "UPDATE IGNORE dbentry, dbheat SET uidgp=uidgroup WHERE uidht=uidheat and uidgroup!=0";
			odbcComm.ExecuteNonQuery();
            Global.SchedRecalc((uint)int.Parse(iCurSes.Value));

			szAlert.Value = szMsg;
		}

		/* This function will auto-generate a schedule grouping competitors with the same availability
		 * together.
		 */
		protected void CompGroup(object sender, EventArgs e)
		{
            if (Global.fLock())
                return;

            SaveSettings(null, null); // in case they forgot to checkin the value in the box
            Global.SetCCouples(iCurSes.Value);

            string szMsg=FillList(true, 1);
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
			csty = 0;

            int iSes = int.Parse(iCurSes.Value);
            uint iGrp = 0; // new group number
            uint iType = 0; // current scheduling type in a grouping
            uint iRound = 1;
            try
            {
                iRound = (uint)int.Parse("0" + txtCFloor.Text);
                if (iRound < 1 || iRound > 7)
                {
                    szAlert.Value = "Count of Floors must be BETWEEN 0 and 8";
                    txtCFloor.Text = "1";
                }
            }
			catch 
			{
                szAlert.Value = "Count of Floors must be BETWEEN 0 and 8 ";
                txtCFloor.Text = "1";
			}
            if (szAlert.Value.Length > 0)
                return;


            string query = "SELECT count(*) ";
            query += "FROM dbentry as xp1, dbentry as xp2 ";
            query += "WHERE (xp1.lidlead = xp2.lidlead OR xp1.lidfollow=xp2.lidfollow OR xp1.lidfollow = xp2.lidlead OR xp1.lidlead=xp2.lidfollow) AND ";

            // These are lifted from other modules and shoud probably be wrapped in methods (members of 
            // globals perhaps, since duplication now exists across 2 modules
            odbcComm.CommandText = "SELECT iround FROM dbheat WHERE uidheat=" + iSes;
            uint maxDancers = (uint)int.Parse(odbcComm.ExecuteScalar().ToString());
            uint MaxInGroup = maxDancers * iRound;

            uint MaxHeatsInGroup = iRound * 8;

            odbcComm.CommandText = "SELECT MAX(uidgroup+1) FROM dbheat WHERE uidgroup<65535";
            iGrp = uint.Parse(odbcComm.ExecuteScalar().ToString());
            if (iGrp < 255)
                iGrp = 255; // HAX - due to MANY ways groupings get done, some assumptions are made about what type of competitor  groupings are
            // iType tracks the first group id for the current dance type. Each new type moves one
            // past it, so groups of different types get separate id runs.
            iType = iGrp; // start with first type that is unused and go from there

            szMsg = szMsg + "\n Total Heats: " + m_cHeatTot + " MaxCouples: " + MaxInGroup;
			
            // IMPORTANT - Default new columns to optioned values whenever we regroup
            odbcComm.CommandText = "UPDATE dbheat SET frotate=0, llocktime=0, wcurord=wcurord+" + (m_cHeatTot + 20) + " WHERE uidheat>255 AND wcurord>" + m_ordStart +" AND wCurses=" + iSes;
            odbcComm.ExecuteNonQuery();

            if (m_cHeats > 0)
            {
                // Restored Phase 4
                // Mask Row order with bit fields
                // assume <= 3 types at first.
                uint sty = (uint)listHeat[0].uidheat & 0xFF;
                // csty counts the type changes between adjacent rows, which is one less than the
                // number of distinct types. AutoFloor uses it to choose the list order.
                for (int im = 0; im < m_cHeats; im++)
                {
                    uint isty = (uint)listHeat[im].uidheat;
                    if (sty != (isty & 0xFF))
                    {
                        sty = (isty & 0xFF);
                        csty++;
                    }

                }

                sty = (uint)listHeat[0].uidheat & 0xFF;
                try
                {
                    for (int ih = 0; ih < m_cHeats; ih++)
                    {
                        objHeat Heat = listHeat[ih];
                        uint nsty = (uint)Heat.uidheat & 0xFF;
                        // On a change of dance type, grouping restarts at the next iType id.
                        if (nsty != sty)
                        {
                            iType++;
                            iGrp = iType;
                            sty = nsty;
                        }
                        int ifn = ih + 1;

                        if (Heat.uidgroup != 0)
                            continue;
                        if (Heat.uidheat <= idRange.Rounds) // skip special heat values
                            continue;

                        string heatNumList = Heat.uidheat.ToString();
                        long lHeatCount = Heat.cCouples;
                        // An oversize heat gets its own locked group, and no siblings are touched
                        // here.
                        if (lHeatCount > maxDancers)
                        {
                            odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + iGrp + " WHERE uidgroup=0 AND uidheat=" + Heat.uidheat; // Dance type is masked in from 0
                            odbcComm.ExecuteNonQuery();
                            listHeat[ih].uidgroup = Heat.uidgroup = iGrp;
                            continue;
                        }

						// Starting here, we have a nonzero high, so look for the groupings
						int cHeatMax = 1;
                        for (; ifn < m_cHeats; ifn++)
						{
                            objHeat FollowingHeat = listHeat[ifn];
                            if (((uint)FollowingHeat.uidheat & 0xFF) != nsty)
							{
								// 2 floors left - break them up to avoid extra preliminaries in newer group
								if (cHeatMax == 1 && Heat.uidgroup == 0 && FollowingHeat.uidgroup == 0)
								{
									odbcComm.CommandText = "UPDATE dbheat SET frotate=1, llocktime=1, uidgroup=" + iGrp + " WHERE uidheat=" + Heat.uidheat;


									odbcComm.ExecuteNonQuery();
									listHeat[ih].uidgroup = Heat.uidgroup = iGrp;
								}

								break;

							}
							if (FollowingHeat.uidgroup != 0) // this heat was to be grouped in earlier
								continue;
							uint N = FollowingHeat.cCouples;
							if (N > maxDancers)
								continue;
							if (((uint)FollowingHeat.uidheat & 0xFF) != sty)
								continue;

							if (cHeatMax < MaxHeatsInGroup && lHeatCount + N <= MaxInGroup)
							{
								odbcComm.CommandText = query + "xp1.uidht =" + FollowingHeat.uidheat + " AND xp2.uidht IN (" + heatNumList + ")";
								int cResult = (int)uint.Parse(odbcComm.ExecuteScalar().ToString());
								if (cResult == 0)
								{
									lHeatCount += N;
									cHeatMax++;
									if (Heat.uidgroup == 0)
									{
										listHeat[ih].uidgroup = Heat.uidgroup=iGrp;
                                        odbcComm.CommandText = "UPDATE dbheat SET fRotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + Heat.uidheat;
										odbcComm.ExecuteNonQuery();
									}


									odbcComm.CommandText = "UPDATE dbheat SET frotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + FollowingHeat.uidheat;
									odbcComm.ExecuteNonQuery();

									listHeat[ifn].uidgroup = FollowingHeat.uidgroup = iGrp;
									heatNumList += "," + FollowingHeat.uidheat; // put heat back;
								}
							}
						}
						// Steps past the ids reserved for this group before the next heat starts
						// one.
						iGrp += (uint)(csty+1); // increase group id to prepare for next one
					} // heat loop

				} // DB catch
				catch (Exception ex)
				{
					Global.WriteSystemLog(ex);
				}
				// split the remaining singles into 2 max groups
				if (iRound > 1)
				{ 
                    csty = 0;
                    AutoFloor(iRound, maxDancers);
				}
            }
			// This is now done in FillList- we just need to fill it again after the stuff above
			FillList(false, 0);
			// Now, go back and seach for pses
			if (m_cHeats > 0)
			{
                for (int ih = 0; ih < m_cHeats; ih++)
				{
					objHeat Heat = listHeat[ih];
					if (Heat.uidgroup != 0)
						continue;
					if (Heat.uidheat <= idRange.Rounds) // skip special heat values
						continue;

					string heatNumList = Heat.uidheat.ToString();
					long lHeatCount = Heat.cCouples;
					// Only heats of 7 couples or fewer are considered for this second grouping.
					if (lHeatCount > 7) // shouldn't happen, but just curious
						continue;
					int cHeatMax = 1;
					int ifn = ih + 1;
					
                    string szPSES = Heat.szDances;
					// Heats with an empty szDances are never grouped in this pass.
					if (szPSES.Length == 0) // non psb cannot be grouped queries
						continue;
                    // Don't do another grouping-  more iteration than necessary
                    iGrp++; // increase group id to prepare for next one
					for (; ifn < m_cHeats; ifn++)
					{
                        objHeat FollowingHeat = listHeat[ifn];
							// so pse and ps are in there - what about and s, or ps and se?  lets go huge and throw them together
						if (szPSES.IndexOf(FollowingHeat.szDances) != 0 && FollowingHeat.szDances.IndexOf(szPSES) != 0) 
							break;
						// A single-dance heat only groups with heats of the same dance-type byte.
						if ((Heat.uidheat & (uint)0x8E) != 0 && (Heat.uidheat & 0xFF) != (FollowingHeat.uidheat & 0xFF)) // single's and mixed cannot be grouped together
							break;

                        if (FollowingHeat.uidgroup == 0)
						{
							uint N = FollowingHeat.cCouples;
							if (N < 8 && cHeatMax < MaxHeatsInGroup && lHeatCount + N <= MaxInGroup)
							{
								odbcComm.CommandText = query + "xp1.uidht =" + FollowingHeat.uidheat + " AND xp2.uidht IN (" + heatNumList + ")";
								int cResult = (int)uint.Parse(odbcComm.ExecuteScalar().ToString());
								if (cResult == 0)
								{
									lHeatCount += N;
									cHeatMax++;
									if (Heat.uidgroup == 0)
									{
										listHeat[ih].uidgroup = Heat.uidgroup=iGrp;
                                        odbcComm.CommandText = "UPDATE dbheat SET fRotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + Heat.uidheat;
										odbcComm.ExecuteNonQuery();
									}
                                    odbcComm.CommandText = "UPDATE dbheat SET fRotate=1, uidgroup=" + iGrp + " WHERE uidheat=" + FollowingHeat.uidheat;
									odbcComm.ExecuteNonQuery();

									listHeat[ifn].uidgroup = FollowingHeat.uidgroup=iGrp;
									heatNumList += "," + FollowingHeat.uidheat; // put heat back;
								}
							}
							// Every ungrouped follower is flagged for renumbering, even when it is
							// not merged.
							odbcComm.CommandText = "UPDATE dbheat SET fRotate=1  WHERE uidheat=" + FollowingHeat.uidheat;
							odbcComm.ExecuteNonQuery();
						}
					}
				}
			}
			// Done - clean up
			// do it again - underrides
			// The only time unlocked is left in group is when it was marked 0 in generation
            // Keep for now till we look more closely at the division of labor, but this looks redundant
			odbcComm.CommandText = "UPDATE dbheat SET uidgroup=0 WHERE llocktime=1 OR fRun=0";
			odbcComm.ExecuteNonQuery();	



            odbcComm.CommandText = "SET @t1:=" + m_ordStart;
			odbcComm.ExecuteNonQuery();
            // This order sorts longer multi-dance strings first inside each group and floor level.
            odbcComm.CommandText = "UPDATE dbheat SET wcurord=(@t1:=(@t1+1)) WHERE frun!=0 AND frotate=1 AND wcurses=" + iSes +
                " order by uidgroup,  fflags&"+ (uint)fheat.idFloor +", LENGTH(szDances) desc";
            odbcComm.ExecuteNonQuery();


            // Keep unallocated heats unallocated
            odbcComm.CommandText = "UPDATE dbheat SET frotate=0, llocktime=0, etime=0 WHERE uidheat>0xFF";
            odbcComm.ExecuteNonQuery();


			// Not sure why this is needed here.  Maybe uidgp is used by dbmaintenance?
			odbcComm.CommandText = "UPDATE dbentry SET uidgp=uidht";
			odbcComm.ExecuteNonQuery();
			odbcComm.CommandText = "UPDATE IGNORE dbentry, dbheat SET uidgp=uidgroup WHERE uidht=uidheat and uidgroup!=0";
			odbcComm.ExecuteNonQuery();

            Global.SchedRecalc((uint)int.Parse(iCurSes.Value));

			szAlert.Value = szMsg;
        }

		// once we have a grouping, do the floor counting
		protected void AutoFloor(uint cFloors, uint ccOnFloor)
		{
			// Option 3 orders by group and then base id so siblings sit together. Option 4 also
			// sorts by couple count within a group.
			FillList(true, (csty > 0)? 3:4);
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
			OdbcDataReader myReader;
			uint iHeat = 0;

            m_cHeats = (int) listHeat.Length;
			if (csty == 0)
				m_cHeats--;

			while(iHeat < m_cHeats)
			{
				if (listHeat[iHeat].uidgroup == 0 || (csty > 0 && (listHeat[iHeat].uidheat&0xFF) != rgsty[0])) // check if single sty dances
				{
					iHeat++;
					continue;
				}
				uint seatTot = 0;
				uint seatSum = 0;
				uint seatCnt = 0;
				uint floor = 1;
				uint CoupleCount = 0;
				uint gid=listHeat[iHeat].uidgroup;

                // count(*) gives the total entries (seats) in the group. count(distinct uidht)
                // gives the number of heats that contribute to it.
                odbcComm.CommandText = "SELECT count(*), count(distinct uidht) FROM dbentry WHERE uidgp=" + listHeat[iHeat].uidgroup;
				myReader = odbcComm.ExecuteReader();
				if (myReader.Read())
				{
					seatTot = (uint)(myReader.GetInt64(0));
					CoupleCount = (uint)(myReader.GetInt64(1));
				}
				myReader.Close();


				// Target seats per floor. For example, 30 seats over 3 floors gives 10, and the
				// floor advances once the running count reaches that.
				seatSum = seatTot/cFloors;

				for (; iHeat < m_cHeats && listHeat[iHeat].uidgroup == gid; iHeat++)
				{
					// The floor number is stored from bit 20 inside mskHeatLevelOrder. Only rows
					// whose level bits are still 0 are written, so a heat is never reassigned.
					odbcComm.CommandText = "UPDATE dbheat SET fflags=(fFlags&(~" + (uint)fheat.idFloor + "))|" + (floor<<20) + " WHERE  uidheat=" + listHeat[iHeat].uidheat + " AND fflags&" + (uint)fheat.idFloor + "=0 "; // only clear the first heat of a group and not extensions
                    // Siblings get the same floor as their first-type heat, but only when that
                    // heat was actually updated.
                    if (odbcComm.ExecuteNonQuery() > 0 && csty > 0)
					{
						for (int iOther = 1; iOther < csty; iOther++)
						{
							odbcComm.CommandText = "UPDATE dbheat SET fflags=(fFlags&(~" + (uint)fheat.idFloor + "))|" + (floor << 20) + " WHERE frun=1 AND  uidheat=" + (listHeat[iHeat].uidheat & 0xFFFFFFFFFFFFFF00 | rgsty[iOther]);
							odbcComm.ExecuteNonQuery();
						}
					}
					// With no more heats than floors, each heat moves to the next floor in turn.
					if (CoupleCount <= cFloors)// more floors than couple - add 1 couple to a floor before moving on
					{
						floor++;
						// The floor number is clamped, so the last floor takes any overflow.
						if (floor >= cFloors)
							floor = cFloors;
						continue;
					}
					seatCnt += listHeat[iHeat].cCouples;
					if (seatCnt >= seatSum)
					{
						floor++;
						if (floor >= cFloors)
							floor = cFloors;
						seatCnt = 0;
					}
				}
			}
		}

		/* This function reverts the heats into the predefined categories */
		protected void Revert(object sender, EventArgs e)
		{
            if (Global.fLock())
                return;
            OdbcCommand odbcComm = new OdbcCommand("", GetOpenCon());
            long lSeg = long.Parse(heatIdCur.Value, System.Globalization.NumberStyles.HexNumber);
            int iSes = int.Parse(iCurSes.Value);

            // this ONLY works if you have exactly 2 rounds
            // build a case statement - just a nested IIF should work too
            // WARNING- in a new settings where blocks are not loaded in block mode this will blow away prior etime settings
			odbcComm.CommandText = "UPDATE dbheat as dbhSeg, dbheat as dbhUpd SET dbhUpd.eTime = dbhSeg.wdeford, dbhUpd.wdefses = dbhSeg.wdefses WHERE dbhSeg.uidheat>0xFFFF AND dbhUpd.wSegment = dbhSeg.uidheat AND (dbhUpd.wcurses=" + iSes + " OR dbhUpd.wdefses=" + iSes +")";
            odbcComm.ExecuteNonQuery();
			odbcComm.CommandText = "UPDATE dbheat AS h1, dbheat AS h2 SET h1.wdeford=h2.wdeford, h1.wsegment=h2.wsegment WHERE h1.uidheat>0xFFFFFFFF && h1.uidheat&0xFFFFFFFF=h2.uidheat";
			odbcComm.ExecuteNonQuery();
			// Copy the block seed value to single rounds to make sure they sort in the order they came in
			odbcComm.CommandText = "UPDATE dbheat AS h1, dbheat AS h2 SET h1.wdeford=h2.wdeford, h1.wsegment=h2.wsegment WHERE h1.uidheat>0xFFFFFF && h1.uidheat&0xFF>0x80 && ((h1.uidheat&0xFFFFFF00)|0x80)=h2.uidheat";
			odbcComm.ExecuteNonQuery();

			// undo roundorder & revert wcurord
			odbcComm.CommandText = "UPDATE dbheat SET frun=1 WHERE uidheat>" + idRange.Breaks + " AND uidheat<" + idRange.Segments;
			odbcComm.ExecuteNonQuery();

            if (lSeg > idRange.Breaks && lSeg < idRange.Segments) // we want to indicate we are operating only on a segment here
			{
				// Restores defaults for every heat in the segment and clears grouping, floors and
				// run flags.
				odbcComm.CommandText = "UPDATE dbheat set wcurses=wdefses, wcurord=wdeford, wheatno=0, llocktime=0,  ltime=0, iround=0, crounds=0, uidBase=0, uidgroup=0, fRun=0, fflags=fflags&0xFF00  WHERE (wsegment =" + lSeg +")  AND uidheat >" + idRange.Rounds;
				odbcComm.ExecuteNonQuery();
				// Special Piece for 2 roiund to make sure round 2 deles with round 1
                odbcComm.CommandText = "UPDATE dbheat as bs, dbheat as rd SET rd.wsegment=bs.wsegment WHERE rd.uidbase=bs.uidheat AND bs.wsegment=" + lSeg;
				odbcComm.ExecuteNonQuery();

                // delete the single dance versions as we put them back into the correct session when we reset them 
                // we also delete the type 2 that we didn't put back in.
                odbcComm.CommandText = "DELETE FROM dbheat WHERE uidheat>" + idRange.Segments + " AND uidheat<" + idRange.Rounds + " AND wsegment=" + lSeg;
				odbcComm.ExecuteNonQuery();
				Global.SetCCouples(iCurSes.Value); // Should be no competitor change - but need number to send to be the same

                int ordStart = 0;
                // The segment's rows are numbered from just after the block row's own position. If
                // that lookup fails, numbering starts from 0.
                odbcComm.CommandText = "SELECT wcurord+1 FROM dbheat WHERE uidheat=" + lSeg;
                try
                {
                   ordStart = int.Parse( odbcComm.ExecuteScalar().ToString()  );
                }
                catch { }
                odbcComm.CommandText = "SET @t1:=" + ordStart + ";";
                odbcComm.ExecuteNonQuery();
                odbcComm.CommandText = "UPDATE dbheat SET wcurord=(@t1:=@t1+1) WHERE fRun>0 AND wsegment=" + lSeg + " ORDER BY etime, wdeford ";
                odbcComm.ExecuteNonQuery();
            }
            else
            {
                // BEGIN SINGLE SESSION CASE
                odbcComm.CommandText = "UPDATE dbheat set wcurses=wdefses, wcurord=wdeford, wheatno=0, llocktime=0,  ltime=0, iround=0, crounds=0, uidBase=0, uidgroup=0, fRun=0, fflags=fflags&0xFF00  WHERE (wcurses=" + iSes + " OR wdefses=" + iSes + ") AND uidheat >" + idRange.Rounds;
				odbcComm.ExecuteNonQuery();

                // delete the block versions of everything first as we wont be able to catch two 
                odbcComm.CommandText = "DELETE FROM dbheat WHERE uidheat>255 AND uidheat<65535 AND wcurses=" + iSes;
				odbcComm.ExecuteNonQuery();
                // delete the single dance versions as we put them back into the correct session when we reset them 
                // we also delete the type 2 that we didn't put back in.
                odbcComm.CommandText = "DELETE FROM dbheat WHERE uidheat>" + idRange.Segments + " AND uidheat<" + idRange.Rounds + " AND wcurses=" + iSes;
                odbcComm.ExecuteNonQuery();
                Global.SetCCouples(iCurSes.Value); // Should be no competitor change - but need number to send to be the same

                odbcComm.CommandText = "SET @t1:=0;";
				odbcComm.ExecuteNonQuery();
                // Orders are spaced per session. For example, session 2 starts at 2*0xFFFF =
                // 131070, so its first row gets 131071.
                odbcComm.CommandText = "UPDATE dbheat SET wcurord=(wcurses*0xFFFF)+(@t1:=@t1+1) WHERE uidheat>" + idRange.Breaks + " AND (wcurses=" + iSes + " OR wdefses=" + iSes + ") ORDER BY wdefses,etime,wdeford ";
				odbcComm.ExecuteNonQuery();
            }
			// Clears the temporary eTime sort key used above.
			odbcComm.CommandText = "UPDATE dbheat SET etime=0 where uidheat>" + idRange.Rounds;
			odbcComm.ExecuteNonQuery();


		}
        private class objHeat
        {
            public ulong uidheat;
            public uint uidgroup;
            public uint cCouples;
            public uint wcurord;
            public uint Priority;
            public string szDances="";
        }
    }
}
