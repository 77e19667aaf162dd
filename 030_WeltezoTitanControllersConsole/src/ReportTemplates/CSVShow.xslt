<?xml version="1.0" encoding="utf-8"?>
<!-- ShowInfo.txt of a show report: the show and console the report was made of, a line each. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:template match="/Report">
    <xsl:value-of select="concat('Show Name: ', @ShowName, '&#13;&#10;')"/>
    <xsl:value-of select="concat('Date: ', @Date, '&#13;&#10;')"/>
    <xsl:value-of select="concat('Software Version: ', @SoftwareVersion, '&#13;&#10;')"/>
    <xsl:value-of select="concat('Console: ', @Legend, '&#13;&#10;')"/>
    <xsl:value-of select="concat('Console Type: ', @ConsoleType, '&#13;&#10;')"/>
  </xsl:template>
</xsl:stylesheet>
