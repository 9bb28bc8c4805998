#!/bin/bash
# Example of 003: runs the portal's PortalInstaller through 003's custom actions Install, Commit and
# Uninstall (examples/CustomActions.cs), as 017_Portal/start.sh does on a first start: the SQL
# Server stand-in for the database, a copy of stubs/windir for the IIS application pool, and a copy
# of 017_Portal/bin so that Portal.dll finds its assemblies and keeps its .installstate there.
#   examples/custom-actions.sh [run folder]      (default: /tmp/custom-actions-run)
# Prints the steps; the whole log is <run folder>/custom-actions.log.
# Settings: SQLSERVER_PORT, SQLSERVER_PG_PORT (see stubs/SqlServer/sqlserver.sh).
set -euo pipefail
repo="$(cd "$(dirname "$0")/.." && pwd)"
run="$(mkdir -p "${1:-/tmp/custom-actions-run}" && cd "${1:-/tmp/custom-actions-run}" && pwd)"
mkdir -p "$run/installer"
cp -r "$repo/017_Portal/bin/." "$run/installer/"
cp "$repo/017_Portal/App_Data/WebPortal.config" "$run/WebPortal.config"
[ -d "$run/windir" ] || cp -r "$repo/stubs/windir" "$run/windir"
export windir="$run/windir" TMPDIR="$run" MONO_IOMAP=all

sqlserver="$repo/stubs/SqlServer/sqlserver.sh"
trap '"$sqlserver" stop "$run/sqlserver"' EXIT
sa="$("$sqlserver" start "$run/sqlserver")"
connection="${sa/;User ID=/;Initial Catalog=Portal;User ID=}"

cd "$run/installer"
mcs -nologo -out:CustomActions.exe -r:SolbeNex.Configuration.Install.dll -r:Microsoft.Deployment.WindowsInstaller.dll "$repo/examples/CustomActions.cs"
# ";;" stands for a ';' inside a value of the CustomActionData.
status=0
mono CustomActions.exe "_Assembly=$run/installer/Portal.dll;Database=${connection//;/;;};ConfigurationFile=$run/WebPortal.config;PreviousVersion=" \
    > "$run/custom-actions.log" || status=$?
grep -E "^(== |Info: |Loading assembly|Updating type context|Existence of database|Updating database to version|Configuring permissions|Saving state|Deleting state)|Exception:" "$run/custom-actions.log" || true
[ -f Portal.dll.installstate ] || echo "Portal.dll.installstate: removed by Uninstall"
echo "IIS application pool now: $(grep -o '<add name="enQsigPortal"[^>]*>' "$windir/system32/inetsrv/config/applicationHost.config")"
exit $status
