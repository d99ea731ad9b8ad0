<?xml version="1.0" encoding="utf-8"?>
<!-- The camera download log (SDCardDownloadLog.xml) as an HTML page. The plug-ins replace the DOWNLOAD_LOG_*
     words with the phrases of the user's language before the transform. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/Downloads">
    <html>
      <head><title>DOWNLOAD_LOG_TITLE</title></head>
      <body>
        <h1>DOWNLOAD_LOG_H1</h1>
        <xsl:for-each select="Download">
          <h2>DOWNLOAD_LOG_DOWNLOAD_DATE: <xsl:value-of select="DownloadDate"/>, DOWNLOAD_LOG_SERIAL_NUMBER: <xsl:value-of select="SerialNumber"/></h2>
          <table border="1">
            <tr>
              <th>DOWNLOAD_LOG_FILE_DATE</th><th>DOWNLOAD_LOG_SOURCE_FILENAME</th><th>DOWNLOAD_LOG_TARGET_FILENAME</th>
              <th>DOWNLOAD_LOG_FILE_SIZE</th><th>DOWNLOAD_LOG_DOWNLOAD_STATUS</th>
            </tr>
            <xsl:for-each select="Files/File">
              <tr>
                <td><xsl:value-of select="FileDate"/></td><td><xsl:value-of select="Source"/></td><td><xsl:value-of select="Target"/></td>
                <td><xsl:value-of select="FileSize"/></td><td><xsl:value-of select="Status"/></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
