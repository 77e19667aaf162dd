<?xml version="1.0" encoding="utf-8"?>
<!-- Effects.csv of a show report: for each effect of the cues the report holds, its table (EffectTable): a header row
     (the cue, the effect, the row's type, then the table's columns in their order), then one row per effect, layer,
     element and animation row of the table. Nothing when the report holds no effect. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:template match="/">
    <xsl:for-each select="//EffectInfo/EffectTable">
      <xsl:variable name="cue" select="ancestor::Cue[1]/@CueID"/>
      <xsl:call-template name="line">
        <xsl:with-param name="first" select="'&quot;CueID&quot;,&quot;EffectId&quot;,&quot;Type&quot;'"/>
        <xsl:with-param name="values" select="Header/Value"/>
      </xsl:call-template>
      <xsl:for-each select="Row">
        <xsl:sort select="@Order" data-type="number"/>
        <xsl:call-template name="line">
          <xsl:with-param name="first" select="concat('&quot;', $cue, '&quot;,&quot;', ../@EffectId, '&quot;,&quot;', @Type, '&quot;')"/>
          <xsl:with-param name="values" select="Value"/>
        </xsl:call-template>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
  <xsl:template name="line">
    <xsl:param name="first"/>
    <xsl:param name="values"/>
    <xsl:value-of select="$first"/>
    <xsl:for-each select="$values">
      <xsl:sort select="@Order" data-type="number"/>
      <xsl:text>,"</xsl:text>
      <xsl:call-template name="escape"><xsl:with-param name="text" select="string(@Content)"/></xsl:call-template>
      <xsl:text>"</xsl:text>
    </xsl:for-each>
    <xsl:text>&#13;&#10;</xsl:text>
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
