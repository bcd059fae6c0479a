<?xml version="1.0" encoding="UTF-8"?>
<!-- Shows an exception log (Exceptions/Exception elements) as an HTML table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/Exceptions">
    <html>
      <body>
        <table border="1">
          <tr><th>Time</th><th>Type</th><th>Message</th><th>Source</th><th>Stack trace</th></tr>
          <xsl:for-each select="//Exception">
            <tr>
              <td><xsl:value-of select="@time"/></td>
              <td><xsl:value-of select="@type"/></td>
              <td><xsl:value-of select="Message"/></td>
              <td><xsl:value-of select="Source"/></td>
              <td><pre><xsl:value-of select="StackTrace"/></pre></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
