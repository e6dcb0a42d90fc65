<%@ Application Language="C#" Inherits="ObveRia.Global" %>
