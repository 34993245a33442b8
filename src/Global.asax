<%@ Application Inherits="TelriDor.MiniAppService.Global" Language="C#" %>
