#!/usr/bin/env bash
# site/start.sh [port=8080] [fastcgi-port=port+1000] - serves this checkout's site/ (and stubs/registry/
# as /registry/ when it exists) with Debian's fastcgi-mono-server4 behind Debian's nginx on 127.0.0.1,
# and waits until the sign-in page answers. Config, pids and logs go to /tmp/zaldetor-site-<port>.
# site/start.sh stop [port=8080] - stops both.
set -u
top=$(cd "$(dirname "$0")/.." && pwd)

stop() {
  local run=/tmp/zaldetor-site-$1 f pid
  for f in nginx fastcgi; do
    [ -f "$run/$f.pid" ] || continue
    pid=$(cat "$run/$f.pid")
    kill "$pid" 2>/dev/null
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    kill -9 "$pid" 2>/dev/null
    rm -f "$run/$f.pid"
  done
}

if [ "${1:-}" = stop ]; then stop "${2:-8080}"; exit 0; fi

port=${1:-8080}
fport=${2:-$((port + 1000))}
run=/tmp/zaldetor-site-$port
stop "$port"
mkdir -p "$run/tmp"

apps="/:$top/site/"
[ -d "$top/stubs/registry" ] && apps="$apps,/registry/:$top/stubs/registry/"

cat > "$run/nginx.conf" <<EOF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$port;
    root $top/site;
    location = / { return 302 /login.aspx; }
    location /registry/ {
      root $top/stubs;
      index index.html;
      include $run/fastcgi.inc;
    }
    location / {
      include $run/fastcgi.inc;
    }
  }
}
EOF
# Debian's fastcgi_params sends the host without the port, which breaks ASP.NET's redirects.
cat > "$run/fastcgi.inc" <<EOF
fastcgi_pass 127.0.0.1:$fport;
fastcgi_param QUERY_STRING \$query_string;
fastcgi_param REQUEST_METHOD \$request_method;
fastcgi_param CONTENT_TYPE \$content_type;
fastcgi_param CONTENT_LENGTH \$content_length;
fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
fastcgi_param PATH_INFO "";
fastcgi_param REQUEST_URI \$request_uri;
fastcgi_param DOCUMENT_URI \$document_uri;
fastcgi_param DOCUMENT_ROOT \$document_root;
fastcgi_param SERVER_PROTOCOL \$server_protocol;
fastcgi_param GATEWAY_INTERFACE CGI/1.1;
fastcgi_param SERVER_SOFTWARE nginx;
fastcgi_param REMOTE_ADDR \$remote_addr;
fastcgi_param REMOTE_PORT \$remote_port;
fastcgi_param SERVER_ADDR \$server_addr;
fastcgi_param SERVER_PORT \$server_port;
fastcgi_param SERVER_NAME \$server_name;
fastcgi_param HTTP_HOST \$http_host;
EOF

cd "$run"
setsid fastcgi-mono-server4 --applications="$apps" --socket=tcp:127.0.0.1:$fport \
  --printlog --loglevels=Standard > "$run/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$run/fastcgi.pid"
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx-error.log" || { stop "$port"; echo "nginx did not start"; exit 1; }

# The first request compiles the application: allow it time.
for _ in $(seq 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/login.aspx")
  case $code in 000|502|503|504) sleep 1 ;; *) echo "site at http://127.0.0.1:$port/ (logs in $run)"; exit 0 ;; esac
done
echo "site did not answer; see $run/fastcgi.log"
exit 1
