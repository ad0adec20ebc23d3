<%@ Application Language="C#" Inherits="FrameworkMVC.MvcApplication" %>
