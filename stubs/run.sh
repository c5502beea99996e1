#!/usr/bin/env bash
# Start command: builds, starts the BaseService stand-in (base web service and update host) on
# localhost, makes sure RenmeDor.exe has a SolraBex.ini pointing at it, runs the launcher with the
# options given, and stops the stand-in when the launcher has ended. Needs a display (DISPLAY).
# Usage: bash stubs/run.sh [launcher options]      (the stand-in's port: PORT, default 8088)
set -e
cd "$(dirname "$0")/.."
port=${PORT:-8088}
out=src/bin/Debug/net48
service=stubs/BaseService/bin/Debug/net48

dotnet build -nologo -v q RenmeDor.slnx >/dev/null

# The update host serves the program folder: the CPMain4 stand-in and this RenmeDor.exe.
mkdir -p "$service/program"
cp stubs/CPMain4/bin/Debug/net48/CPMain4.exe "$out/RenmeDor.exe" "$service/program/"

ini="$out/SolraBex.ini"
location="<WebServiceLocation><![CDATA[http://localhost:$port/Services/BaseService/Service.asmx]]></WebServiceLocation>"
if [ ! -f "$ini" ] || ! grep -q '<SolraBex' "$ini"; then
  echo "<SolraBex><Database>$location</Database></SolraBex>" > "$ini"
elif ! grep -q '<WebServiceLocation>' "$ini"; then
  if grep -q '<Database>' "$ini"; then
    sed -i "s|<Database>|<Database>$location|" "$ini"
  else
    sed -i "s|<SolraBex */>|<SolraBex><Database>$location</Database></SolraBex>|; t; s|<SolraBex>|<SolraBex><Database>$location</Database>|" "$ini"
  fi
fi

mono "$service/BaseService.exe" "$port" "$service/program" &
stand_in=$!
trap 'kill $stand_in 2>/dev/null' EXIT
sleep 1
mono "$out/RenmeDor.exe" "$@"
