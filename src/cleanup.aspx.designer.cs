namespace Onsite_Server
{
    namespace Registrar
    {
        public partial class cleanup
        {
            protected global::System.Web.UI.HtmlControls.HtmlForm form1;
            protected global::System.Web.UI.WebControls.DropDownList selField;
            protected global::System.Web.UI.WebControls.ListBox lstFrom;
            protected global::System.Web.UI.WebControls.TextBox txtTo;
            protected global::System.Web.UI.WebControls.Button btnConvert;
        }
    }
}
