<?xml version="1.0" encoding="utf-8"?>
<!-- ELNETOR inserts one template per filtered question after the catch-all template below. -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:tpi="http://www.show.scot.nhs.uk/isd/ThirdPartyInterface"
    xmlns:SchMatObj="urn:xsltExtension-SchemeMatch"
    xmlns:DatMatObj="urn:xsltExtension-DateMatch"
    xmlns:RegExpObj="urn:xsltExtension-RegularExpression">
  <xsl:template match="*">
    <xsl:copy>
      <xsl:apply-templates/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
