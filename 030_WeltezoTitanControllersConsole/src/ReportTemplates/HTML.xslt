<?xml version="1.0" encoding="utf-8"?>
<!-- HTMLReport.html of a show report (also the page the PDF report is printed from): the logo and the show, then a
     plain table per section (fixtures, memories, chases, cue lists, palettes, groups: a column per attribute the
     section's elements hold, the icon first where the element has one) and a table of all their cues. Images are
     named from ImagePathPrefix: the logo by the report's Logo attribute, each icon as ICONID.png. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>
  <xsl:param name="ImagePathPrefix"/>
  <xsl:key name="column" match="Report/*/*/@* | Report/Playbacks/*/*/@*" use="concat(generate-id(../..), '|', name())"/>
  <xsl:key name="cueColumn" match="Cue/@*" use="name()"/>
  <xsl:template match="/Report">
    <html>
      <head><title><xsl:value-of select="@ShowName"/></title></head>
      <body>
        <img src="{$ImagePathPrefix}{@Logo}" alt="Logo"/>
        <h1><xsl:value-of select="@ShowName"/></h1>
        <p><xsl:value-of select="concat(@Date, ', ', @Legend, ' (', @ConsoleType, ', ', @SoftwareVersion, ')')"/></p>
        <xsl:for-each select="Fixtures | Playbacks/* | Palettes | Groups">
          <xsl:variable name="section" select="."/>
          <h2><xsl:value-of select="name()"/></h2>
          <xsl:call-template name="table">
            <xsl:with-param name="rows" select="*"/>
            <xsl:with-param name="columns" select="*/@*[generate-id() = generate-id(key('column', concat(generate-id($section), '|', name()))[1])]"/>
            <xsl:with-param name="icons" select="true()"/>
          </xsl:call-template>
        </xsl:for-each>
        <xsl:if test="//Cue">
          <h2>Cues</h2>
          <xsl:call-template name="table">
            <xsl:with-param name="rows" select="//Cue"/>
            <xsl:with-param name="columns" select="//Cue/@*[generate-id() = generate-id(key('cueColumn', name())[1])]"/>
          </xsl:call-template>
        </xsl:if>
      </body>
    </html>
  </xsl:template>
  <xsl:template name="table">
    <xsl:param name="rows"/>
    <xsl:param name="columns"/>
    <xsl:param name="icons" select="false()"/>
    <table border="1" cellspacing="0" cellpadding="2">
      <tr>
        <xsl:if test="$icons"><th>Icon</th></xsl:if>
        <xsl:for-each select="$columns"><th><xsl:value-of select="name()"/></th></xsl:for-each>
      </tr>
      <xsl:for-each select="$rows">
        <xsl:variable name="row" select="."/>
        <tr>
          <xsl:if test="$icons">
            <td><xsl:if test="@IconId &gt; 0"><img src="{$ImagePathPrefix}{@IconId}.png" alt="{@IconId}"/></xsl:if></td>
          </xsl:if>
          <xsl:for-each select="$columns"><td><xsl:value-of select="$row/@*[name() = name(current())]"/></td></xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
