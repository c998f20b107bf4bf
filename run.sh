#!/usr/bin/env bash
# Builds the page's libraries into src/bin/, starts MariaDB and loads db/schema.sql, then serves src/ through
# fastcgi-mono-server4 behind nginx at http://127.0.0.1:8080. Run again, it restarts what it started.
# "./run.sh test" then runs the tests against the started page.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
mkdir -p run

dotnet build lib -c Release -nologo -v q

service mariadb status >/dev/null 2>&1 || service mariadb start
mysql -e "create database if not exists pos character set utf8mb4;
    create user if not exists 'pos'@'localhost' identified by 'pos'; grant all on pos.* to 'pos'@'localhost';"
mysql pos < db/schema.sql

for name in fastcgi nginx; do
    if [ -f "run/$name.pid" ]; then
        kill "$(cat "run/$name.pid")" 2>/dev/null || true
        sleep 1
    fi
done

nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid

cat > run/nginx.conf <<CONF
pid $root/run/nginx.pid;
error_log $root/run/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$root/run/nginx.conf"

page=http://127.0.0.1:8080/Inventory/DataXML/StockCountAdjustmentData.aspx
for i in $(seq 60); do
    if curl -sf "$page?action=getCountDate&langId=2" > /dev/null; then
        echo "The page answers at $page"
        break
    fi
    [ "$i" -lt 60 ] || { echo "The page does not answer: see run/fastcgi.log" >&2; exit 1; }
    sleep 2
done

if [ "${1:-}" = test ]; then
    dotnet test tests -nologo
fi
