<%@ Application Language="C#" Inherits="AssetManage.Global" %>
