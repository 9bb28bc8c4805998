#!/bin/bash
# Starts 016, the file synchronisation service, as a console program on this machine (Mono), over the
# SQL Server stand-in (stubs/SqlServer) and a WebPortal.config in <run folder>/App_Data:
#   016_BrarebexEvdaDorPortalFileSynchro/start.sh <run folder>
# The first start builds 016 and 017 (017 holds the portal's database installer), creates the portal
# database "Portal" and writes the plainest WebPortal.config the service reads; later starts keep both.
# Settings for the first start: SYNC_OTHER_ROLES (space-separated base URLs of other portal roles),
# SYNC_USE_ANTIVIRUS (true/false, default true). The service runs until Enter or Ctrl+C; the SQL Server
# stand-in is stopped then. Debug log: <run folder>/logs/FileSynchronization.log.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$here/.." && pwd)"
run="$(mkdir -p "${1:?run folder}" && cd "$1" && pwd)"
mkdir -p "$run/bin" "$run/App_Data" "$run/Files" "$run/logs" "$run/eventlog"

dotnet build "$here/Brarebex.EvdaDor.Portal.FileSynchronization.csproj" -nologo -v q > "$run/build.log"
cp -r "$here/bin/Debug/net48/." "$run/bin/"

sqlserver="$repo/stubs/SqlServer/sqlserver.sh"
sa="$("$sqlserver" start "$run/sqlserver")"
trap '"$sqlserver" stop "$run/sqlserver"' EXIT
server="$(sed -n 's/.*Data Source=\([^;]*\);.*/\1/p' <<< "$sa")"
sapassword="$(sed -n 's/.*Password=\([^;]*\)$/\1/p' <<< "$sa")"
connection="Data Source=$server;Initial Catalog=Portal;User ID=PortalLogin;Password=Portal-Pa55"

if [ ! -f "$run/database-created" ]; then
    dotnet build "$repo/017_Portal/Portal.csproj" -nologo -v q >> "$run/build.log"
    cat > "$run/create-database.cs" <<CS
var manager = new Portal.Code.WebPortalDatabaseManager { NewSettings = new Brarebex.EvdaDor.Data.DatabaseSettings { ServerName = "$server", DatabaseName = "Portal", UserName = "PortalLogin", Password = "Portal-Pa55" } };
manager.CreateDatabase(new Brarebex.EvdaDor.Data.DatabaseAuthentication(Brarebex.EvdaDor.Data.DatabaseAuthenticationType.EvdaDorSql) { Username = "sa", Password = "$sapassword" }, false);
Console.WriteLine("Portal database created.");
CS
    (cd "$repo/017_Portal/bin" && csharp -r:Portal.dll -r:Brarebex.EvdaDor.dll -r:System.Data.dll "$run/create-database.cs")
    touch "$run/database-created"
fi

config="$run/App_Data/WebPortal.config"
if [ ! -f "$config" ]; then
    roles=""
    for role in ${SYNC_OTHER_ROLES:-}; do roles="$roles<role address=\"$role\" />"; done
    cat > "$config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <configSections>
    <section name="brarebex.evdador.diagnostics" type="Brarebex.EvdaDor.Diagnostics.DiagnosticsConfigurationSection, Brarebex.EvdaDor" />
    <section name="brarebex.evdador.webportal" type="Brarebex.EvdaDor.WebPortal.WebPortalRoleConfigurationSection, Brarebex.EvdaDor.Portal.Common" />
    <section name="portal.code.storageservice" type="Brarebex.EvdaDor.Portal.StorageServiceConfigurationSection, Brarebex.EvdaDor.Portal.Common" />
    <section name="portal.code.intrawebroleconfiguration" type="Brarebex.EvdaDor.Portal.IntraWebRoleConfigurationSection, Brarebex.EvdaDor.Portal.Common" />
  </configSections>
  <connectionStrings>
    <add name="Database" connectionString="$connection" />
  </connectionStrings>
  <brarebex.evdador.diagnostics logFile="$run/logs/FileSynchronization.log">
    <logCategories>
      <category name="Brarebex.EvdaDor.Portal.FileSynchronization" isDebugLogEnabled="true" />
      <category name="Brarebex.EvdaDor.Portal.Storage" isDebugLogEnabled="true" />
      <category name="Brarebex.EvdaDor.Portal.IntraWebRole" isDebugLogEnabled="true" />
    </logCategories>
  </brarebex.evdador.diagnostics>
  <brarebex.evdador.webportal>
    <features useCyrenAntivirus="${SYNC_USE_ANTIVIRUS:-true}" defaultFileLifeTime="14.00:00:00" />
  </brarebex.evdador.webportal>
  <portal.code.storageservice>
    <storage>
      <localDirectory roleId="FileSynchronization" path="$run/Files" />
    </storage>
  </portal.code.storageservice>
  <portal.code.intrawebroleconfiguration>
    <roles>$roles</roles>
  </portal.code.intrawebroleconfiguration>
</configuration>
XML
fi

cd "$run/bin"
MONO_EVENTLOG_TYPE="local:$run/eventlog" mono Brarebex.EvdaDor.Portal.FileSynchronization.exe -console
