<%@ Application Inherits="TELVILIO.API.WebApiApplication" Language="C#" %>
