#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:8080/: MariaDB (loading the schema and seed when the databases are
# missing), Mono's fastcgi server for src/ and nginx in front of it. Run again to restart the site.
# Build first (README). Logs go to /tmp/onsite/. With --fresh the databases are dropped and loaded anew.
set -e
cd "$(dirname "$0")/.."
top=$PWD
run=/tmp/onsite
mkdir -p "$run" "$top/src/App_Data/mail" "$top/src/App_Data/wdsf" "$top/src/Reports/Docs"
export MONO_IOMAP=all

# the database
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('')"
if [ "$1" = "--fresh" ]; then
  mysql -e 'DROP DATABASE IF EXISTS _pelvito; DROP DATABASE IF EXISTS dem'
fi
if ! mysql -e 'USE _pelvito' 2>/dev/null; then
  mysql < db/central.sql
  mysql -e 'CREATE DATABASE dem'
  mysql dem < db/event.sql
  mysql < db/seed.sql
fi

# the site: Mono's fastcgi server behind nginx
pkill -f 'fastcgi-mono-server4.exe' 2>/dev/null && sleep 1 || true
nohup fastcgi-mono-server4 /applications=/:"$top/src" /socket=tcp:127.0.0.1:9000 /loglevels=Error \
  > "$run/fastcgi.log" 2>&1 &
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $run; fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:8080;
    root $top/src;
    # a folder's address gets its slash here (Mono's own redirect drops the port)
    if (-d \$request_filename) { rewrite ^(.*[^/])\$ \$1/ permanent; }
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_buffering off;
      fastcgi_read_timeout 3600;
    }
  }
}
CONF
if [ -f "$run/nginx.pid" ] && kill -0 "$(cat "$run/nginx.pid")" 2>/dev/null; then
  nginx -c "$run/nginx.conf" -s reload
else
  nginx -c "$run/nginx.conf"
fi
for i in $(seq 1 60); do
  curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break
  sleep 1
done
echo "start: the site is on http://127.0.0.1:8080/"
