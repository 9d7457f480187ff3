#!/bin/sh
# Starts the stand-in for the AutoUpdates0100 web service on 127.0.0.1:1400, serving the folder given
# to it as http://localhost:1400/Main01030000/ (AutoUpdates0100.asmx is copied into it; everything
# else, xDB/Files/ among it, is served as plain files). Run by mono-fastcgi-server4 behind nginx.
# Stop it with: kill $(cat FOLDER/.service/*.pid)
set -e
dir=$(cd "${1:?usage: start-service.sh FOLDER}" && pwd)
state="$dir/.service"
mkdir -p "$state" "$dir/xDB/Files"
cp "$(dirname "$0")/AutoUpdates0100.asmx" "$dir/"
cat > "$state/nginx.conf" <<CONF
daemon off;
pid $state/nginx.pid;
error_log $state/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $state;
  fastcgi_temp_path $state;
  server {
    listen 127.0.0.1:1400;
    location /Main01030000/ { alias $dir/; }
    location ~ \.asmx {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $dir/AutoUpdates0100.asmx;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/Main01030000:"$dir" /socket=tcp:127.0.0.1:9000 > "$state/fastcgi.log" 2>&1 &
echo $! > "$state/fastcgi.pid"
nginx -c "$state/nginx.conf" > "$state/nginx.log" 2>&1 &
for i in $(seq 50); do
  curl -sf -o /dev/null "http://127.0.0.1:1400/Main01030000/AutoUpdates0100.asmx?wsdl" && break
  sleep 1
done
cat "$state"/*.pid
