#!/usr/bin/env bash
# Starts ePOSTerminal on this machine with the stand-ins it needs: the backoffice (EPOSTERMINAL_API_URL,
# default http://127.0.0.1:5080), a network printer on 127.0.0.1:9100 and a paired Bluetooth printer
# "POS-58 BT" (EPOSTERMINAL_BT_PRINTERS, on 127.0.0.1:9101), then the app in the host, which reads
# show / tap / type / pick / answer / back / wait / quit from standard input.
# Data (SQLite, receipts, logs, the backoffice's issued tokens, printed jobs in printer-<port>.txt) go to EPOSTERMINAL_DATA (default .run/).
set -euo pipefail
cd "$(dirname "$0")"
export EPOSTERMINAL_DATA="${EPOSTERMINAL_DATA:-$PWD/.run}"
export EPOSTERMINAL_API_URL="${EPOSTERMINAL_API_URL:-http://127.0.0.1:5080}"
export EPOSTERMINAL_BT_PRINTERS="${EPOSTERMINAL_BT_PRINTERS:-POS-58 BT|66:22:33:44:55:66|9101}"
mkdir -p "$EPOSTERMINAL_DATA"
dotnet build ePOSTerminal.sln -nologo -v q > "$EPOSTERMINAL_DATA/build.log" || { cat "$EPOSTERMINAL_DATA/build.log"; exit 1; }

dotnet run --no-build --project stubs/Backoffice -- --urls "$EPOSTERMINAL_API_URL" --tokens "$EPOSTERMINAL_DATA/backoffice-tokens.json" > "$EPOSTERMINAL_DATA/backoffice.log" 2>&1 &
pids=$!
for port in 9100 9101; do
  dotnet run --no-build --project stubs/Printer -- "$port" "$EPOSTERMINAL_DATA/printer-$port.bin" > "$EPOSTERMINAL_DATA/printer-$port.txt" 2>&1 &
  pids="$pids $!"
done
trap 'kill $pids 2>/dev/null || true' EXIT
for _ in $(seq 100); do curl -sf "$EPOSTERMINAL_API_URL/api/health" > /dev/null && break; sleep 0.2; done

dotnet run --no-build --project stubs/Host
