<?xml version="1.0" encoding="utf-8"?>
<!-- Shapes.csv of a show report: every shape of the cues the report holds, one row each: the cue it runs in, then the
     shape's attributes. Nothing when the report holds no shape. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:key name="column" match="ShapeInfo/@*" use="name()"/>
  <xsl:template match="/">
    <xsl:variable name="rows" select="//ShapeInfo"/>
    <xsl:variable name="columns" select="$rows/@*[generate-id() = generate-id(key('column', name())[1])]"/>
    <xsl:if test="$rows">
      <xsl:call-template name="field"><xsl:with-param name="value" select="'CueID'"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
      <xsl:for-each select="$columns">
        <xsl:call-template name="field"><xsl:with-param name="value" select="name()"/></xsl:call-template>
      </xsl:for-each>
    </xsl:if>
    <xsl:for-each select="$rows">
      <xsl:variable name="row" select="."/>
      <xsl:call-template name="field"><xsl:with-param name="value" select="ancestor::Cue[1]/@CueID"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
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
