#!/usr/bin/env bash
# Builds ConsoleApp1 and runs the real exe under Mono as a user does, against folders made here.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1
T=$(mktemp -d)
trap 'rm -rf "$T"' EXIT
mkdir -p "$T/m1/a" "$T/m1/c" "$T/m2/b" "$T/out"
echo req > "$T/m1/a/benlink.req1"
printf '\0\0AB\r\nCD{|\377E' > "$T/m1/a/benlink.rsp1"
echo rsp > "$T/m1/c/benlink.rsp1"
echo req > "$T/m2/b/benlink.req1"
cp src/bin/Release/net48/ConsoleApp1.exe "$T/"
cat > "$T/ConsoleApp1.exe.config" <<XML
<configuration><appSettings>
<add key="dirsToMonitor" value="$T/m1;$T/m2" /><add key="outputDirectory" value="$T/out" />
</appSettings></configuration>
XML
LOG="$T/out/Logs/BenLinkResponseFileResults.txt"
# The creation time's format follows the culture, and the subfolders' order the file system.
mask() { sed -E 's/Creation time [^>]*(->|$)/Creation time T\1/' "$@" | sort; }
run() { (cd "$T" && MONO_IOMAP=all mono ConsoleApp1.exe) | mask; }
OUT=$(run); FIRST=$(mask "$LOG")
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
has() { grep -qxF "$1" <<<"$OUT"; }
check "the job: both folders scanned, request and response lines on the console and in the log" \
  'has "$T/m1/a/benlink.req1 Creation time T" && has "$T/m2/b/benlink.req1 Creation time T" && grep -q "^$T/m1/a/benlink.rsp1 Creation time T->" <<<"$OUT" && [ "$OUT" = "$FIRST" ]'
check "a missing response is logged, a missing request is not" \
  'has "$T/m2/b/benlink.rsp1 Does Not exist." && ! grep -q "m1/c/benlink.req1" <<<"$OUT"'
check "runs of bytes 32..122 kept, each other run one ;" 'has "$T/m1/a/benlink.rsp1 Creation time T->AB;CD;E"'
run >/dev/null
check "a second run starts the log fresh" '[ "$(mask "$LOG")" = "$FIRST" ]'
sed -i "s|$T/m2\"|$T/m2;\"|" "$T/ConsoleApp1.exe.config"
check "a trailing ; in dirsToMonitor ends no run" '(cd "$T" && MONO_IOMAP=all mono ConsoleApp1.exe >/dev/null)'
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
