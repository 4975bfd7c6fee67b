#!/usr/bin/env bash
# Lays out the host's site (bin/, each part's .ascx under ~/iParts/McGladrey/wvSuite/<part>/, the
# assets) in ./site of the checkout and serves it at http://127.0.0.1:$WV_PORT/ (run through wv.sh start).
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
site="$root/site"
dotnet build "$root/stubs/host/wvHost.csproj" -nologo -v q >/dev/null
rm -rf "$site"; mkdir -p "$site/bin" "$site/scripts" "$site/iParts/McGladrey/wvSuite"
cp "$root"/stubs/host/site/*.aspx "$site/"
sed "s/@DBPORT@/$WV_DB_PORT/" "$root/stubs/host/site/web.config.template" > "$site/web.config"
cp "$root"/stubs/host/bin/Debug/net48/*.dll "$root"/stubs/host/bin/Debug/net48/wvHost.exe "$site/bin/"
for d in "$root"/src/wv*/; do
    part=$(basename "$d")
    ls "$d"*.ascx >/dev/null 2>&1 || continue
    mkdir -p "$site/iParts/McGladrey/wvSuite/$part"
    cp "$d"*.ascx "$site/iParts/McGladrey/wvSuite/$part/"
done
# the upload folder setting of stubs/db/13_fileupload_data.sql, served as ~/Uploads
mkdir -p /tmp/wvsuite-fileupload && ln -s /tmp/wvsuite-fileupload "$site/Uploads"
find "$root/src/wvSuite" -maxdepth 1 -type f ! -name '*.cs' -exec cp {} "$site/iParts/McGladrey/wvSuite/" \;
# jQuery from the npm registry, for the pages that show a part
if [ ! -f /tmp/wvsuite-jquery/node_modules/jquery/dist/jquery.min.js ]; then
    npm install --silent --prefix /tmp/wvsuite-jquery jquery@3 >/dev/null 2>&1 || true
fi
cp /tmp/wvsuite-jquery/node_modules/jquery/dist/jquery.min.js "$site/scripts/jquery.js" 2>/dev/null || touch "$site/scripts/jquery.js"
cd "$site"
exec mono "$site/bin/wvHost.exe" "$site" "$WV_PORT"
