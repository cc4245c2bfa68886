<%@ Application Codebehind="Global.asax.cs" Inherits="Draroro.Sage200.WebAPI.WebApiApplication" Language="C#" %>
