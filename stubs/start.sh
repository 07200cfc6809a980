#!/usr/bin/env bash
# Starts the stand-in servers on 127.0.0.1 (azurite for Table and Blob storage, cosmosdb-server for
# DocumentDB, api-server.js for the game's API), unless they are already running, then puts in the
# default state (seed.js). Their PIDs go to stubs/.pids for stop.sh.
set -euo pipefail
cd "$(dirname "$0")"

[ -d node_modules ] || npm ci --no-audit --no-fund >/dev/null
for host in devstoreaccount1.blob.localhost devstoreaccount1.table.localhost devstoreaccount1.queue.localhost; do
  grep -q "[[:space:]]$host\b" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if up 10000; then
  echo "stand-in servers already running"
  exit 0
fi

node azurite.js --inMemoryPersistence --disableTelemetry --skipApiVersionCheck --loose --silent \
  --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 > azurite.log 2>&1 &
echo $! > .pids
node node_modules/@vercel/cosmosdb-server/lib/cli.js --no-ssl --host 127.0.0.1 --port 10081 > cosmosdb.log 2>&1 &
echo $! >> .pids
node api-server.js 10080 > api-server.log 2>&1 &
echo $! >> .pids

for port in 10000 10002 10080 10081; do
  for _ in $(seq 1 100); do up $port && break; sleep 0.2; done
  up $port || { echo "port $port did not open" >&2; bash stop.sh; exit 1; }
done
node seed.js "$@"
echo "stand-in servers started"
