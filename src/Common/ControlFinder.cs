/*
 * Finds a descendant control by ID depth-first: it checks each control's own naming scope, then
 * recurses into the children in order, and returns the first match or null.
 */
using System.Web.UI;


namespace Onsite_Server.Common
{
	internal static class ControlFinder
	{
		public static Control FindControlRecursive(this Control control, string id)
		{
			if (control == null) return null;
			Control ctrl = control.FindControl(id);
			if (ctrl == null)
			{
				foreach (Control child in control.Controls)
				{
					ctrl = FindControlRecursive(child, id);
					if (ctrl != null) break;
				}
			}
			return ctrl;
		}
	}
}
