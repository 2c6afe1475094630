#!/usr/bin/env bash
# Installs what the site needs on a Debian machine; safe to run again.
set -e
export DEBIAN_FRONTEND=noninteractive
need=""
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server unixodbc odbc-mariadb chromium chromium-driver; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  apt-get install -y -qq $need
fi
# the driver name the code connects with
grep -q '^\[MySQL ODBC 5.1 Driver\]' /etc/odbcinst.ini 2>/dev/null || printf '\n[MySQL ODBC 5.1 Driver]\nDriver=libmaodbc.so\nDescription=MariaDB under the name the site uses\n' >> /etc/odbcinst.ini
# the code spells tables in several letter cases and relies on lenient inserts
cat > /etc/mysql/mariadb.conf.d/99-onsite.cnf <<'CNF'
[mysqld]
lower_case_table_names=1
sql_mode=NO_ENGINE_SUBSTITUTION
bind-address=127.0.0.1
CNF
# a server that the package started before these settings takes them at a restart
if mysqladmin ping >/dev/null 2>&1 && [ "$(mysql -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
  service mariadb restart >/dev/null
fi
# the live sentinel looks up the results site's host name: it resolves to this machine
grep -q 'www.results.example' /etc/hosts || echo '127.0.0.1 www.results.example' >> /etc/hosts
echo "install: done"
