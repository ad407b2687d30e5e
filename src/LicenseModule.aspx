<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<p>The licence server stand-in refuses every licence, so there are none to manage.</p>
<w:Button id="btnClose" runat="server" Text="Close" Handler="OnClose" />
