#!/bin/bash
# Starts the web portal (017) on this machine: the SQL Server stand-in (stubs/SqlServer, over PostgreSQL),
# the portal database installed by PortalInstaller through 003's custom actions with the Windows Installer
# stand-in, fastcgi-mono-server4 serving the site and nginx in front of it, all on 127.0.0.1:
#   017_Portal/start.sh [run folder]        (default: /tmp/portal-run)
# Run `dotnet build Security.sln` first. The first start installs the database; later starts keep it.
# Settings: PORTAL_PORT (nginx, default 8017), PORTAL_FASTCGI_PORT (default 9017), SQLSERVER_PORT and
# SQLSERVER_PG_PORT (see stubs/SqlServer/sqlserver.sh),
# PORTAL_SMTP_HOST and PORTAL_SMTP_PORT (the SMTP server replies go to; default localhost:25). Ctrl+C stops everything by process id.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$here/.." && pwd)"
run="$(mkdir -p "${1:-/tmp/portal-run}" && cd "${1:-/tmp/portal-run}" && pwd)"
port="${PORTAL_PORT:-8017}"
fastcgiport="${PORTAL_FASTCGI_PORT:-9017}"

packages=()
command -v fastcgi-mono-server4 > /dev/null || packages+=(mono-fastcgi-server4)
command -v nginx > /dev/null || [ -x /usr/sbin/nginx ] || packages+=(nginx-light)
if [ ${#packages[@]} -gt 0 ]; then
    sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
    $sudo apt-get update > /dev/null
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y "${packages[@]}" > "$run/apt.log"
fi

# The site: the files of 017_Portal, with App_Data (written by the portal) and the IIS configuration
# (written by the installer's application pool step) copied into the run folder.
site="$run/site"
mkdir -p "$site" "$run/tmp" "$run/logs" "$run/eventlog"
for f in Global.asax Web.config Views Content bin "$here"/*.svc; do ln -sfn "$here/$(basename "$f")" "$site/$(basename "$f")"; done
# With PORTAL_SMTP_HOST/PORTAL_SMTP_PORT set, Web.config is a copy naming that SMTP server (the mail gateway's address).
if [ -n "${PORTAL_SMTP_HOST:-}${PORTAL_SMTP_PORT:-}" ]; then
    rm -f "$site/Web.config"
    sed "s|<network host=\"[^\"]*\" port=\"[^\"]*\"|<network host=\"${PORTAL_SMTP_HOST:-localhost}\" port=\"${PORTAL_SMTP_PORT:-25}\"|" "$here/Web.config" > "$site/Web.config"
fi
[ -d "$site/App_Data" ] || cp -r "$here/App_Data" "$site/App_Data"
# A fresh WebPortal.config on every start: Mono's Configuration.Save(Modified), which the portal calls
# when it adds a section, writes the sections it has read as empty (the connection string among them).
cp "$here/App_Data/WebPortal.config" "$site/App_Data/WebPortal.config"
ln -sfn App_Data "$site/app_data"
[ -d "$run/windir" ] || cp -r "$repo/stubs/windir" "$run/windir"
export windir="$run/windir" TMPDIR="$run/tmp" MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:$run/eventlog"

pids=()
sqlserver="$repo/stubs/SqlServer/sqlserver.sh"
stop() {
    trap - EXIT INT TERM
    for pid in "${pids[@]}"; do kill "$pid" 2> /dev/null || true; done
    "$sqlserver" stop "$run/sqlserver"
}
trap stop EXIT
trap 'exit 0' INT TERM

sa="$("$sqlserver" start "$run/sqlserver")"
connection="${sa/;User ID=/;Initial Catalog=Portal;User ID=}"
sed -i "s|<add name=\"Database\" connectionString=\"[^\"]*\"|<add name=\"Database\" connectionString=\"$connection\"|" "$site/App_Data/WebPortal.config"

if [ ! -f "$run/database-installed" ]; then
    # What Windows Installer does with the deferred custom actions: Install, then Commit, with the
    # parameters in CustomActionData (";;" stands for a ';' inside a value). The program runs from a
    # copy of bin/, so Portal.dll finds its assemblies (and its .installstate stays in the run folder).
    installer="$run/installer"
    mkdir -p "$installer" && cp -r "$here/bin/." "$installer/"
    cat > "$installer/Install.cs" <<CS
using System;
using Microsoft.Deployment.WindowsInstaller;
using SolbeNex.Configuration.Install;

static class Install
{
    static int Main()
    {
        System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out));
        var session = new Session();
        session["CustomActionData"] = "_Assembly=$installer/Portal.dll;Database=${connection//;/;;};ConfigurationFile=$site/App_Data/WebPortal.config;PreviousVersion=";
        var install = ManagedInstallerCustomActions.Install(session);
        var commit = install == ActionResult.Success ? ManagedInstallerCustomActions.Commit(session) : install;
        Console.WriteLine("PortalInstaller: Install " + install + ", Commit " + commit);
        return commit == ActionResult.Success ? 0 : 1;
    }
}
CS
    (cd "$installer" && mcs -nologo -out:Install.exe -r:SolbeNex.Configuration.Install.dll -r:Microsoft.Deployment.WindowsInstaller.dll Install.cs \
        && mono Install.exe > "$run/install.log") || { grep -v "^Checking wheter" "$run/install.log" >&2; exit 1; }
    grep "^PortalInstaller:" "$run/install.log"
    touch "$run/database-installed"
fi

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fastcgiport" /logfile="$run/logs/fastcgi.log" /loglevels=Standard > "$run/logs/fastcgi.out" 2>&1 &
pids+=($!)

cat > "$run/nginx.conf" <<NGINX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/logs/nginx-error.log;
daemon off;
events { worker_connections 64; }
http {
    access_log $run/logs/nginx-access.log;
    client_body_temp_path $run/tmp/nginx-body;
    fastcgi_temp_path $run/tmp/nginx-fastcgi;
    proxy_temp_path $run/tmp/nginx-proxy;
    uwsgi_temp_path $run/tmp/nginx-uwsgi;
    scgi_temp_path $run/tmp/nginx-scgi;
    client_max_body_size 0;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:$fastcgiport;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
NGINX
/usr/sbin/nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)

echo "The web portal: http://127.0.0.1:$port/   (logs: $run/logs; Ctrl+C stops it)"
wait
