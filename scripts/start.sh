#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:8080/: MariaDB (loading the schema and seed when the databases are
# missing), Mono's fastcgi server for src/ and nginx in front of it. Run again to restart the site.
# Build first (README). Logs go to /tmp/onsite/. With --fresh the databases are dropped and loaded anew.
set -e
# the servers started here must not hold the caller's open files (such as a lock)
for fd in $(ls /proc/$$/fd); do [ "$fd" -gt 2 ] && eval "exec $fd>&-" 2>/dev/null || true; done
cd "$(dirname "$0")/.."
top=$PWD
run=/tmp/onsite
mkdir -p "$run" "$top/src/App_Data/mail" "$top/src/App_Data/wdsf" "$top/src/Reports/Docs"
export MONO_IOMAP=all

# the database
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('')"
if [ "$1" = "--fresh" ] || ! mysql -e 'USE _pelvito' 2>/dev/null; then
  mysql -e 'DROP DATABASE IF EXISTS _pelvito; DROP DATABASE IF EXISTS dem; CREATE DATABASE dem'
  mysql < db/central.sql
  mysql dem < db/event.sql
  mysql < db/seed.sql
fi

# the online results server's stand-in, when the current event posts live: a second MariaDB on port 3307
# (data in /var/lib/onsite-online), given a fresh copy of the event's database when it starts
evt=$(mysql -N -e 'SELECT szid FROM _pelvito.gdbevent WHERE fflags&0xFF000000!=0 AND fflags&0x00100000!=0 LIMIT 1')
online="mysql -h127.0.0.1 -P3307 -uroot"
if [ -n "$evt" ]; then
  if [ ! -d /var/lib/onsite-online/mysql ]; then
    mariadb-install-db --no-defaults --user=mysql --datadir=/var/lib/onsite-online \
      --auth-root-authentication-method=normal >/dev/null
  fi
  fresh="$1"
  if ! $online -e 'SELECT 1' >/dev/null 2>&1; then
    fresh=--fresh
    nohup mariadbd --no-defaults --user=mysql --datadir=/var/lib/onsite-online --port=3307 \
      --bind-address=127.0.0.1 --socket=/var/lib/onsite-online/online.sock --pid-file=/var/lib/onsite-online/online.pid \
      --lower_case_table_names=1 --sql_mode=NO_ENGINE_SUBSTITUTION > "$run/online.log" 2>&1 &
    for i in $(seq 1 30); do $online -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
  fi
  if [ "$fresh" = "--fresh" ]; then
    $online -e "DROP DATABASE IF EXISTS \`$evt\`; CREATE DATABASE \`$evt\`; DROP DATABASE IF EXISTS _pelvito"
    $online < db/central.sql
    mysqldump "$evt" | $online "$evt"
  fi
fi

# the site: Mono's fastcgi server behind nginx
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
user root;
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
      fastcgi_pass unix:$run/fastcgi.sock;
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
  nginx -c "$run/nginx.conf" -s reload 2>/dev/null
else
  nginx -c "$run/nginx.conf"
fi
# start the fastcgi server; under Mono a fresh server now and then can't change an ODBC connection's database
# (the driver answers HY001) until it is restarted, so check a page that does, and start it again if needed
cur=$(mysql -N -e 'SELECT szid FROM _pelvito.gdbevent WHERE fflags&0xFF000000!=0 LIMIT 1')
for try in 1 2 3; do
  pkill -f 'fastcgi-mono-server4.exe' 2>/dev/null || true
  for i in $(seq 1 50); do pgrep -f 'fastcgi-mono-server4.exe' >/dev/null || break; sleep 0.2; done
  rm -f "$run/fastcgi.sock"   # a unix socket: a restart needn't wait for a TCP port's closed connections to expire
  nohup fastcgi-mono-server4 /applications=/:"$top/src" /socket=unix:"$run/fastcgi.sock" /loglevels=Error \
    >> "$run/fastcgi.log" 2>&1 &
  for i in $(seq 1 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break
    sleep 1
  done
  curl -sf -o /dev/null "http://127.0.0.1:8080/Register/default.aspx?event=$cur" && break
done
curl -sf -o /dev/null "http://127.0.0.1:8080/Register/default.aspx?event=$cur" || { echo "start: the site did not answer (see $run/)" >&2; exit 1; }
echo "start: the site is on http://127.0.0.1:8080/"
