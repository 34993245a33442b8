#!/bin/sh
# Starts the application under /FxMiniAppService/ on http://127.0.0.1:${PORT:-8080}:
# Mono's FastCGI server hosts src/ (the web root) and nginx passes every request to it.
# Build first: dotnet build src. Stop with: kill $(cat /tmp/fxminiappservice/*.pid)
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
RUN_DIR=${RUN_DIR:-/tmp/fxminiappservice}
mkdir -p "$RUN_DIR"
# A server already started from here is stopped first, so that a new build is picked up.
for pid in "$RUN_DIR"/*.pid; do
    if [ -f "$pid" ]; then kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; fi
done
sleep 1
# Points the vendor's cloud services at the stand-in served with the application (stubs/CloudServices).
STANDIN=http://127.0.0.1:$PORT/FxMiniAppService/CloudStandIn
cat > "$ROOT/src/standin.config" <<CONF
<appSettings>
  <add key="MiniAppProxyUrl" value="$STANDIN/MiniAppsProxy/" />
  <add key="WxAppBackstageUrl" value="$STANDIN/Backstage/" />
  <add key="ProductRegUrl" value="$STANDIN/Register/" />
  <add key="ProductRegSoapUrl" value="$STANDIN/Registration" />
</appSettings>
CONF
cat > "$RUN_DIR/nginx.conf" <<CONF
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN_DIR;
    fastcgi_temp_path $RUN_DIR;
    proxy_temp_path $RUN_DIR;
    uwsgi_temp_path $RUN_DIR;
    scgi_temp_path $RUN_DIR;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/FxMiniAppService:"$ROOT/src/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"
nginx -c "$RUN_DIR/nginx.conf"
# The first request starts the application: wait until the gateway answers.
for i in $(seq 1 60); do
    curl -sf -m 60 -o /dev/null -d '{}' "http://127.0.0.1:$PORT/FxMiniAppService/MiniAppAPIGateway.gspx" && break
    sleep 1
done
