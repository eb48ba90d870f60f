<?xml version="1.0" encoding="utf-8"?>
<!-- Copies the root with its records sorted by RecordedDate, newest first. -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:tpi="http://www.show.scot.nhs.uk/isd/ThirdPartyInterface">
  <xsl:output method="xml" indent="no"/>
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:for-each select="*">
        <xsl:sort select="descendant::tpi:RecordedDate" order="descending"/>
        <xsl:copy-of select="."/>
      </xsl:for-each>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
