<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<w:UserControlContainer id="view" runat="server" />
