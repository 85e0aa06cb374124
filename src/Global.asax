<%@ Application Inherits="VisionZeroRest.Global" Language="C#" %>
