<%@ WebService Language="C#" Class="LORVARA.Gateway.ThirdPartyInterface.ThirdPartyInterface" %>
