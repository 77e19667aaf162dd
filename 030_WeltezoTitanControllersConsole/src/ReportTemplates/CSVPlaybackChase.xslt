<?xml version="1.0" encoding="utf-8"?>
<!-- Chases.csv of a show report: a header row of the attributes the report's Chase elements hold, then one row per
     element with its values (quoted, quotes doubled). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:key name="column" match="Playbacks/Chases/Chase/@*" use="name()"/>
  <xsl:template match="/">
    <xsl:variable name="rows" select="/Report/Playbacks/Chases/Chase"/>
    <xsl:variable name="columns" select="$rows/@*[generate-id() = generate-id(key('column', name())[1])]"/>
    <xsl:for-each select="$columns">
      <xsl:call-template name="field"><xsl:with-param name="value" select="name()"/></xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="$rows">
      <xsl:variable name="row" select="."/>
      <xsl:for-each select="$columns">
        <xsl:call-template name="field"><xsl:with-param name="value" select="$row/@*[name() = name(current())]"/></xsl:call-template>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
  <xsl:template name="field">
    <xsl:param name="value"/>
    <xsl:param name="last" select="position() = last()"/>
    <xsl:text>"</xsl:text>
    <xsl:call-template name="escape"><xsl:with-param name="text" select="string($value)"/></xsl:call-template>
    <xsl:text>"</xsl:text>
    <xsl:choose><xsl:when test="$last"><xsl:text>&#13;&#10;</xsl:text></xsl:when><xsl:otherwise>,</xsl:otherwise></xsl:choose>
  </xsl:template>
  <xsl:template name="escape">
    <xsl:param name="text"/>
    <xsl:choose>
      <xsl:when test="contains($text, '&quot;')">
        <xsl:value-of select="substring-before($text, '&quot;')"/>
        <xsl:text>""</xsl:text>
        <xsl:call-template name="escape"><xsl:with-param name="text" select="substring-after($text, '&quot;')"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
