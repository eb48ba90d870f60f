#!/usr/bin/env bash
# Starts the third party web service on this machine: builds it, lays the site out in run/PORT/
# (untracked, with a fresh copy of config/LogonInfo.xml), and runs Mono's FastCGI server behind
# nginx, both on 127.0.0.1. Ctrl-C stops both.
# Usage: 003_LORVARAGatewayThirdPartyInterfac/start.sh [PORT]   (default 8080; FastCGI uses PORT+1)
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="${1:-8080}"
fastcgi_port=$((port + 1))
site="$here/run/$port"

rm -rf "$site"
mkdir -p "$site/config" "$site/services" "$site/nginx"
cp "$here/config/LogonInfo.xml" "$site/config/"
cp "$here/services/ThirdPartyInterface.asmx" "$site/services/"
dotnet build "$here/src/LORVARA.Gateway.ThirdPartyInterface.csproj" -nologo -v q -o "$site/bin"

cat > "$site/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $site/nginx/nginx.pid;
error_log $site/nginx/error.log;
events { worker_connections 64; }
http {
    access_log $site/nginx/access.log;
    client_body_temp_path $site/nginx/body;
    fastcgi_temp_path $site/nginx/fastcgi;
    proxy_temp_path $site/nginx/proxy;
    uwsgi_temp_path $site/nginx/uwsgi;
    scgi_temp_path $site/nginx/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fastcgi_port;
        }
    }
}
CONF

fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fastcgi_port &
fastcgi_pid=$!
trap 'kill $fastcgi_pid $nginx_pid 2>/dev/null' EXIT
trap 'exit 130' INT TERM
nginx -e "$site/nginx/error.log" -c "$site/nginx/nginx.conf" &
nginx_pid=$!
echo "Serving http://127.0.0.1:$port/services/ThirdPartyInterface.asmx (WSDL: add ?wsdl). Ctrl-C stops."
wait
