namespace Onsite_Server.Reports
{
    public partial class stats
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList lstSzYear;
        protected global::System.Web.UI.WebControls.Label lblcEntries;
        protected global::System.Web.UI.WebControls.Label lblcEvent;
        protected global::System.Web.UI.WebControls.Label lblcComp;
        protected global::System.Web.UI.WebControls.Label lblcSheet;
        protected global::System.Web.UI.WebControls.CheckBox chkDivision;
        protected global::System.Web.UI.WebControls.CheckBox chkSkill;
        protected global::System.Web.UI.WebControls.CheckBox chkAge;
        protected global::System.Web.UI.WebControls.Label lblcFirst;
        protected global::System.Web.UI.WebControls.CheckBox chkPro;
        protected global::System.Web.UI.WebControls.CheckBox chkNewcomer;
        protected global::System.Web.UI.WebControls.CheckBox chkAdult;
        protected global::System.Web.UI.WebControls.Label lblcSecond;
        protected global::System.Web.UI.WebControls.CheckBox chkAmateur;
        protected global::System.Web.UI.WebControls.CheckBox chkBronze;
        protected global::System.Web.UI.WebControls.CheckBox chkYouth;
        protected global::System.Web.UI.WebControls.Label lblcThird;
        protected global::System.Web.UI.WebControls.CheckBox chkTeams;
        protected global::System.Web.UI.WebControls.CheckBox chkSilver;
        protected global::System.Web.UI.WebControls.CheckBox chkOpen;
        protected global::System.Web.UI.WebControls.Label lblcFourth;
        protected global::System.Web.UI.WebControls.CheckBox chkProAm;
        protected global::System.Web.UI.WebControls.CheckBox chkGold;
        protected global::System.Web.UI.WebControls.Label lblcFifth;
        protected global::System.Web.UI.WebControls.CheckBox chkDSS;
        protected global::System.Web.UI.WebControls.CheckBox chkNovice;
        protected global::System.Web.UI.WebControls.Label lblcSixth;
        protected global::System.Web.UI.WebControls.CheckBox chkGlobal;
        protected global::System.Web.UI.WebControls.CheckBox chkPreChamp;
        protected global::System.Web.UI.WebControls.CheckBox chkStudent;
        protected global::System.Web.UI.WebControls.CheckBox chkChamp;
        protected global::System.Web.UI.WebControls.Label lblcTotal;
        protected global::System.Web.UI.WebControls.CheckBox chkSolos;
        protected global::System.Web.UI.WebControls.CheckBox chkOther;
        protected global::System.Web.UI.WebControls.Label lblcAmSel;
        protected global::System.Web.UI.WebControls.CheckBox chkMixed;
        protected global::System.Web.UI.WebControls.CheckBox chkScholarship;
        protected global::System.Web.UI.WebControls.Label lblcAmTot;
    }
}
