<%@ WebService Language="C#" Class="ObveRia.WebServices.DchPruchody, ObveRia" %>
