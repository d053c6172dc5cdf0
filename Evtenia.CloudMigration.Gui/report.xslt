<?xml version="1.0" encoding="utf-8"?>
<!--
  Turns the exported computer list (report.xml, written by ReportWriter) into report.html.
  ReportWriter puts this file beside report.xml in ProgramData\Evtenia\Cloud Migration Tool\Report.
  The input is the XmlSerializer form of List<SerialisableEndpoint> with a Date element added after
  the root's start tag; FailureRemedy may carry href, kbaName and endText attributes where its text
  held a ["address"|name] link.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" encoding="utf-8" />

  <xsl:template match="/ArrayOfSerialisableEndpoint">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <title>Cloud Migration Tool report</title>
        <style type="text/css">
          body { font-family: Calibri, Arial, sans-serif; font-size: 10pt; }
          table { border-collapse: collapse; }
          th, td { border: 1px solid #c0c0c0; padding: 3px 6px; text-align: left; vertical-align: top; }
          th { background-color: #e8e8e8; }
          ul { margin: 0; padding-left: 16px; }
        </style>
      </head>
      <body>
        <h1>Cloud Migration Tool report</h1>
        <p><xsl:value-of select="Date" /></p>
        <table>
          <tr>
            <th>Computer</th>
            <th>Domain</th>
            <th>Operating system</th>
            <th>Group</th>
            <th>Status</th>
            <th>Severity</th>
            <th>Migratable</th>
            <th>Excluded</th>
            <th>Exclusion reason</th>
            <th>Installed features</th>
            <th>Server roles</th>
            <th>Update location</th>
            <th>Last message</th>
            <th>Not cloud ready because</th>
            <th>Rules</th>
          </tr>
          <xsl:apply-templates select="SerialisableEndpoint" />
        </table>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="SerialisableEndpoint">
    <tr>
      <td><xsl:value-of select="Name" /></td>
      <td><xsl:value-of select="DomainName" /></td>
      <td><xsl:value-of select="OperatingSystemStr" /><xsl:text> </xsl:text><xsl:value-of select="ServicePack" /></td>
      <td><xsl:value-of select="GroupPath" /></td>
      <td><xsl:value-of select="MigrationStateStr" /></td>
      <td><xsl:value-of select="SeverityStr" /></td>
      <td><xsl:value-of select="Migratable" /></td>
      <td><xsl:value-of select="ExcludedByAdministratorStr" /></td>
      <td><xsl:value-of select="ExclusionReason" /></td>
      <td><xsl:value-of select="InstalledFeaturesStr" /></td>
      <td><xsl:value-of select="ServerRolesStr" /></td>
      <td><xsl:value-of select="PrimaryUpdateLocation" /></td>
      <td><xsl:value-of select="LastMessageTimeStr" /></td>
      <td><xsl:value-of select="NotCloudReadyReasonsStr" /></td>
      <td>
        <ul>
          <xsl:apply-templates select="RuleTexts/SerialisableRuleTextResource[normalize-space(FailureDescription) != '']" />
        </ul>
      </td>
    </tr>
  </xsl:template>

  <xsl:template match="SerialisableRuleTextResource">
    <li>
      <xsl:value-of select="FailureDescription" />
      <xsl:if test="normalize-space(FailureRemedy) != '' or FailureRemedy/@href">
        <xsl:text> (</xsl:text>
        <xsl:apply-templates select="FailureRemedy" />
        <xsl:text>)</xsl:text>
      </xsl:if>
    </li>
  </xsl:template>

  <xsl:template match="FailureRemedy">
    <xsl:value-of select="." />
    <xsl:if test="@href">
      <a href="{@href}"><xsl:value-of select="@kbaName" /></a>
      <xsl:value-of select="@endText" />
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
