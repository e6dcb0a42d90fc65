<%@ Page Language="C#" AutoEventWireup="true" %>
<%-- The download that Attachment.Send hands on through the session (FileData, FileName). --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        AlriDor.Attachment.Flush(this);
    }
</script>
