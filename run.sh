#!/usr/bin/env bash
# Starts AncientDesk against the stand-in servers of stubs/StubServer: the stub listens on a free
# 127.0.0.1 port, a product.json in the data folder points the licence, update and vision URLs at it,
# then the app runs (under xvfb-run when there is no display). The stub stops when the app ends.
set -euo pipefail
cd "$(dirname "$0")"
export ANCIENTDESK_DATA_ROOT="${ANCIENTDESK_DATA_ROOT:-${XDG_CONFIG_HOME:-$HOME/.config}/AncientDesk}"
dotnet build -v q -nologo stubs/StubServer >/dev/null
dotnet build -v q -nologo src/AncientDesk.App >/dev/null
url="http://127.0.0.1:$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
dotnet stubs/StubServer/bin/Debug/net10.0/StubServer.dll --urls "$url" &
stub=$!
trap 'kill $stub' EXIT
mkdir -p "$ANCIENTDESK_DATA_ROOT"
python3 - "$url" "$ANCIENTDESK_DATA_ROOT/product.json" <<'PY'
import json, sys, urllib.parse
url, out = sys.argv[1:]
# The manifest keeps the path of the shipped UpdateManifestUrl, on the stub's host.
path = urllib.parse.urlparse(json.load(open("src/AncientDesk.Infrastructure/product.json"))["UpdateManifestUrl"]).path
json.dump({"LicenseServerUrl": url, "UpdateManifestUrl": url + path, "AnthropicBaseUrl": url, "OpenAiBaseUrl": url}, open(out, "w"))
PY
app=(dotnet src/AncientDesk.App/bin/Debug/net10.0/AncientDesk.dll)
if [ -n "${DISPLAY:-}" ]; then "${app[@]}"; else xvfb-run -a "${app[@]}"; fi
