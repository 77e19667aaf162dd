<?xml version="1.0" encoding="utf-8"?>
<!-- Cues.csv of a show report: every cue the report holds (of memories, chases, cue lists and palettes), one row each:
     the playback or palette it belongs to, then the cue's attributes. Nothing when the report holds no cue. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:key name="column" match="Cue/@*" use="name()"/>
  <xsl:template match="/">
    <xsl:variable name="rows" select="//Cue"/>
    <xsl:variable name="columns" select="$rows/@*[generate-id() = generate-id(key('column', name())[1])]"/>
    <xsl:if test="$rows">
      <xsl:call-template name="field"><xsl:with-param name="value" select="'Owner'"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
      <xsl:call-template name="field"><xsl:with-param name="value" select="'OwnerId'"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
      <xsl:for-each select="$columns">
        <xsl:call-template name="field"><xsl:with-param name="value" select="name()"/></xsl:call-template>
      </xsl:for-each>
    </xsl:if>
    <xsl:for-each select="$rows">
      <xsl:variable name="row" select="."/>
      <xsl:variable name="owner" select="ancestor::*[@PlaybackId or @PaletteId][1]"/>
      <xsl:call-template name="field"><xsl:with-param name="value" select="name($owner)"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
      <xsl:call-template name="field"><xsl:with-param name="value" select="$owner/@PlaybackId | $owner/@PaletteId"/><xsl:with-param name="last" select="false()"/></xsl:call-template>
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
