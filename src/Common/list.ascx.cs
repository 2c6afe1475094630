using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

/************
	Provide a placeholder for a list box.
*/

namespace Onsite_Server.common {
	public class ListItem : TableRow {
		public string	szVal	= "";			//	Value item is pointing to
		public string	szText	= "";			//	Text shown
		public string	szShort	= "";			//	Display Text (shown in sequence pt view)
		public int		wmin	= 0;			//	minimum vote count
		public int		wlow	= 0;			//	point of 2nd vote
		public int		wmax	= 0;			//	minimum to get a vote
		public ulong	fMemb	= 0;			//	mask of events that member is in
		public int		iRow	= 0;			//	row number in this list
		public bool		fChecked	= false;	//	is this item currently checked
		public string	szStd	= "";			//	mark formats
		public string	szLat	= "";
		public string	szSmt	= "";
		public string	szRhy	= "";
		public string	szPostBack	="";
		public string	szDblClk	="";

		public ListItem( string szV, string szT, string szDbl, string cId, int iR ) {
			szVal		= szV;
			szText		= szT;
			wmin	= wmax	= wlow	= 0;
			iRow		= iR;
			szDblClk	= szDbl;
			szPostBack	= cId + "Clk(" + iR + ")";
		}
		public ListItem( string szV, string szT, string szS, string szDbl, string cId, int iR ) {
			szVal		= szV;
			szText		= szT;
			szShort		= szS;
			wmin	= wmax	= wlow	= 0;
			iRow		= iR;
			szDblClk	= szDbl;
			szPostBack	= cId + "Clk(" + iR + ")";
		}
		public ListItem( string szV, string szT, string szS, ulong fMbr, string szDbl, string cId, int iR ) {
			szVal		= szV;
			szText		= szT;
			szShort		= szS;
			fMemb		= fMbr;
			wmin	= wmax	= wlow	= 0;
			iRow		= iR;
			szDblClk	= szDbl;
			szPostBack	= cId + "Clk(" + iR + ")";
		}
		public ListItem( string szV, string szT, string szS, int min, int low, int max, string szDbl, string cId, int iR ) {
			szVal		= szV;
			szText		= szT;
			szShort		= szS;
			wmin	= min;
			wlow	= low;
			wmax	= max;
			iRow		= iR;
			szDblClk	= szDbl;
			szPostBack	= cId + "Clk(" + iR + ")";
		}
		public ListItem( string szV, string szT, string std, string lat, string smt, string rhy, string szDbl, string cId, int iR ) {
			szVal		= szV;
			szText		= szT;
			szStd		= std;
			szLat		= lat;
			szSmt		= smt;
			szRhy		= rhy;
			iRow		= iR;
			szDblClk	= szDbl;
			szPostBack	= cId + "Clk(" + iR + ")";
		}
	}
}

namespace Onsite_Server.common {
	public partial class SimpleList : System.Web.UI.UserControl {
		public	string m_szDblClk	= "";
		public	string ReSize		= "";

		//	the lists of this browser's session, by client id (kept between its post-backs)
		private System.Collections.ArrayList	rgListName	{ get { return SessionList( "rgListName" ); } }
		private System.Collections.ArrayList	rgLists		{ get { return SessionList( "rgLists" ); } }
		private		 System.Collections.ArrayList	rgListCur;

		private int iListCur	= 0;  //	index of this list instance

		private System.Collections.ArrayList SessionList( string szKey ) {
			if ( Session[szKey] == null )
				Session[szKey]	= new System.Collections.ArrayList();
			return (System.Collections.ArrayList) Session[szKey];
		}


		//***************************************************************
		//		Backcolor{}
		//===============================================================
		//	Changes the background color of the current list instance
		//***************************************************************
		public string backcolor {
			get{	return	slPanel.BackColor.Name;	}
			set{	slPanel.BackColor	= ListTable.BackColor	= Color.FromName(value);	}
		}

		//***************************************************************
		//		Page_Load()
		//===============================================================
		//	Load of asp elements into List.aspx
		//***************************************************************
		protected void Page_Load( object sender, EventArgs e ) {
			if ( ! IsPostBack ) {
				if ( ReSize.CompareTo("no") == 0 )
					slPanel.Style.Remove("resize");
				ListTable.Style.Add( "cursor", "pointer" );
				ListTable.Style.Add( "table-layout", "fixed" );
				ListTable.Style.Add( "user-select", "none" );
				ListTable.Style.Add( "-moz-user-select", "-moz-none" );
				ListTable.Style.Add( "-webkit-user-select", "none" );
				FillListBox();
			} else {
				this.Loaded();
				String eventTarget	= Request.Form["__EVENTTARGET"];
				if ( eventTarget == null ) 
					eventTarget	= "";
				String eventArgument	= Request.Form["__EVENTARGUMENT"] == null
										? "" : (String)Request.Form["__EVENTARGUMENT"];
				if ( eventTarget.CompareTo( ClientID ) == 0 && fSingleSel.Value.CompareTo( "true" ) == 0  ) {
					SetSelected( Int32.Parse( eventArgument ) );
				}
				FillListBox();
			}    
		}

//	Must call explicitly to retrieve/check-verify the integrity of the list on loads
//	the protected pointers cannot be accessed in Page_Load
//	in can occur when a post back has occured, with the list retains data

		public bool Loaded() {			
			iListCur	= rgListName.IndexOf( ClientID );
			if ( iListCur >= 0 ) {
				rgListCur	= (System.Collections.ArrayList)rgLists[iListCur];
				//	clear out the check mark
				for ( int i = 0; i < rgListCur.Count; i++ )
					((ListItem) rgListCur[i]).fChecked = false;
				return SetChecks();
			}
			rgLists.Add( new System.Collections.ArrayList() );
			iListCur	= rgListName.Add( ClientID );
			rgListCur	= (System.Collections.ArrayList)rgLists[iListCur];
			return false;
		}

		public string	IsSingleSel() {
			return fSingleSel.Value;
		}


		//	functions to manage the method inside List onSelect() function
		public void SingleSelection() {	fSingleSel.Value = "true";					}

		//***************************************************************
		//		SetChecks()
		//===============================================================
		//	Set the cached and aspx in the ListIndex for all the items
		// that are selected in the InList.
		//***************************************************************
		public bool SetChecks() {
			string szChk = lstChk.Value;
			while ( szChk.Length > 1 ) {
				try {
					int		iCh = Int32.Parse( szChk.Substring( 0, szChk.IndexOf(',') ) );
					if ( iCh < rgListCur.Count && iCh >= 0 )
						((ListItem)(rgListCur[iCh])).fChecked = true;
				} catch { }
				if ( szChk.IndexOf(',') < 0 )
					break;
				szChk = szChk.Substring( szChk.IndexOf(',') + 1 );
			}
			return true;
		}


		//***************************************************************
		//		FillListBox()
		//===============================================================
		//	clear the ListIndex, then go thru the arraylist and
		//	fill the listbox with a Row Object.  A Row object contains
		//	a cell Object that contains the text shown to the user.
		//***************************************************************
		public void FillListBox() {
			Loaded();
			ListTable.Attributes.Add( "tabindex", "1" );
			ListTable.Rows.Clear();
			ListTable.Attributes.Add( "tabindex", "0" );
			for ( int i = 0; i < rgListCur.Count; i++ ) {
				ListItem		li	= (ListItem) rgListCur[i];
				TableCell		tc	= new TableCell();

				tc.Attributes.Add( "onclick", li.szPostBack + "; return(false);" );
				if ( li.szDblClk.Length > 0 )
					tc.Attributes.Add( "ondblclick", li.szDblClk + "(" + li.iRow + "); return(false);" );
				tc.Wrap	= false;

				string		szTxt	= li.szText;
				if ( li.wmax > 500 )
					szTxt	+= " " + li.wlow + "+";
				else if ( li.wmax > 0 )
					if ( li.wlow == 0 )
						szTxt	+= " ->" + li.wmax;
					else
						szTxt	+= " " + li.wlow + "-" + li.wmax;
				tc.Text	= szTxt;

				TableRow		tr	= new TableRow();
				tr.ID	= li.iRow.ToString();
				if ( li.fChecked ) {
					tr.BackColor	= slPanel.ForeColor;
					tr.ForeColor	= slPanel.BackColor;
				}
				tr.Attributes.Add( "sval", li.szVal == null ? "" : li.szVal );
				tr.Attributes.Add( "txt",  li.szText == null ? "" : li.szText );
				if ( li.szShort.Length > 0 )
					tr.Attributes.Add( "shrt", li.szShort == null ? "" : li.szShort );
				if ( li.wmin + li.wlow + li.wmax > 0 ) {
					tr.Attributes.Add( "wmin", li.wmin.ToString() );
					tr.Attributes.Add( "wlow", li.wlow.ToString() );
					tr.Attributes.Add( "wmax", li.wmax.ToString() );
				}
				tr.Attributes.Add( "fMemb",	li.fMemb.ToString() );
				if ( (li.fMemb & 0x8000000000000000UL) != 0 )		tr.Attributes.Add( "fHide",	"1" );
				if ( li.szStd.Length > 0 )
					tr.Attributes.Add( "szStd", li.szStd == null ? "" : li.szStd );
				if ( li.szLat.Length > 0 )
					tr.Attributes.Add( "szLat", li.szLat == null ? "" : li.szLat );
				if ( li.szSmt.Length > 0 )
					tr.Attributes.Add( "szSmt", li.szSmt == null ? "" : li.szSmt );
				if ( li.szRhy.Length > 0 )
					tr.Attributes.Add( "szRhy", li.szRhy == null ? "" : li.szRhy );

				tr.Cells.Add( tc );
				ListTable.Rows.Add( tr );
			}
		}

		public void Resize( int h, int w ) {
			slPanel.Style.Add( "HEIGHT", h.ToString() + "px" );
			slPanel.Style.Add( "WIDTH",  w.ToString() + "px" );
			//	Scroll bar takes up a bit
			ListTable.Style.Add( "WIDTH",  (w-18).ToString() + "px" );
		}


		//***************************************************************
		//		ClearCache()
		//===============================================================
		//	delete all the cached list data
		//***************************************************************
		public void ClearCache() {
			rgLists.Clear();
			rgListName.Clear();
			rgListCur		= null;
		}


		//	the following functions are supportive functions to set
		//	the event functions in the list item.
		public void SetDblClk( string szFunc ) {	m_szDblClk = szFunc;	}

		//	create a new list member and add it to our tracking structs
		public void Add( string szValue, string szText ) {
			rgListCur.Add( new ListItem(szValue,szText, m_szDblClk, ClientID, rgListCur.Count));
		}
		public void Add( string szValue, string szText, string szShort ) {
			rgListCur.Add( new ListItem( szValue, szText, szShort, m_szDblClk, ClientID, rgListCur.Count ));
		}
		public void Add( string szValue, string szText, string szShort, ulong lMbr ) {
			rgListCur.Add( new ListItem(szValue,szText,szShort,lMbr,m_szDblClk, ClientID, rgListCur.Count));
		}
		public void Add( string szValue, string szText, string szShort, int wmin, int wlow, int wmax ) {
			rgListCur.Add( new ListItem(szValue,szText,szShort,wmin,wlow,wmax,m_szDblClk, ClientID, rgListCur.Count));
		}
		public void Add( string szValue, string szText, string std, string lat, string smt, string rhy ) {
			rgListCur.Add( new ListItem(szValue,szText,std,lat,smt,rhy,m_szDblClk, ClientID, rgListCur.Count));
		}

		public void showList() {	FillListBox();			}

		public void Clear() {	//	delete all the list data
			Loaded();
			int iList	= rgListName.IndexOf( ClientID );
			((System.Collections.ArrayList)rgLists[iList]).Clear();

			ListTable.Rows.Clear();
			lstChk.Value	= "";
			iListCur		= 0;	//	clear off the list pointer as there are no items anymore
		}
		public void ClearSel() {	lstChk.Value		= "";							}
		public int Count() {		return	rgListCur.Count;						}
		public bool IsSelected( int i ) {	return ((ListItem)rgListCur[i]).fChecked;}
		public void SetSelected( int item ) {
			for ( int i = 0; i < rgListCur.Count; i++ )
				((ListItem)rgListCur[i]).fChecked	= false;
			lstChk.Value							= "";
			if ( item >= 0 ) {
				lstChk.Value						= item.ToString() + ",";
				((ListItem)rgListCur[item]).fChecked= true;
			}
		}

		public override void Focus() {	//	focus this item
			ListTable.Focus();
		}

		public void ClearSelected( int item ) {
			((ListItem)rgListCur[item]).fChecked	= false;
			string szChk	= "," + lstChk.Value;
			lstChk.Value	= szChk.Replace( "," + item + ",", "," ).Substring(1);
		}
		public int SelectedIndex() {	//	 find 1st selected item
			for ( int i = 0; i < rgListCur.Count; i++ )
				if ( ((ListItem)rgListCur[i]).fChecked )
					return i;
			return -1;
		}
		public string Value( int i ) {	return ((ListItem)rgListCur[i]).szVal;		}
	}
}
