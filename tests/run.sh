#!/bin/bash
# Runs the programs built in bin/ as a user does, each case in a fresh temporary folder.
BIN=$(cd "$(dirname "$0")/../bin" && pwd)
ROOT=$(mktemp -d)
trap 'rm -rf "$ROOT"' EXIT
export LC_ALL=C
exec </dev/null
passed=0
failed=0

check() # check WHAT COMMAND...: counts COMMAND's success
{
	local what=$1
	shift
	if "$@"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $what"; fi
}

fresh()
{
	cd "$(mktemp -d -p "$ROOT")"
}

cuts() # the Start-End pairs of a cpf's CutElements, one a line
{
	sed -n 's/.*StartPosition="\([0-9]*\)" EndPosition="\([0-9]*\)".*/\1-\2/p' "$1"
}

tools() # the stand-ins' lines that renbetec's output holds, one a line
{
	tr '\r' '\n' < "$1" | grep -E '^(BonTsDemuxCLI|aften|logofindES|logoskipES|CMIndex|SetSuspendState)'
}

# renbetec on one recording: the four tools run in order and the wav is replaced by the ac3
fresh
echo recording > X.ts
mono "$BIN/renbetec.exe" X.ts > out
check "renbetec on a .ts exits 0" [ $? = 0 ]
check "renbetec runs the tools in order, without CMIndex" [ "$(tools out)" = "$(printf 'BonTsDemuxCLI X.ts\naften -b 256 X.wav X.ac3\nlogofindES X.m2v\nlogoskipES X.logo.txt X.m2v')" ]
check "renbetec leaves the ac3 and deletes the wav" [ "$(ls)" = "$(printf 'X.ac3\nX.logo.txt\nX.m2v\nX.ts\nout')" ]

# renbetec alone in its folder: no tool is there, so nothing is written
fresh
mkdir alone rec
cp "$BIN/renbetec.exe" alone/
echo recording > rec/X.ts
mono alone/renbetec.exe rec/X.ts > out
check "renbetec without tools exits 0" [ $? = 0 ]
check "renbetec without tools says NO for each" [ "$(grep -c '^NO .*\.exe$' out)" = 5 ]
check "renbetec without tools writes nothing" [ "$(ls rec)" = X.ts ]

# renbetec on a wishlist: only the existing .ts are processed and indexed, then the PC is put to sleep
fresh
echo a > a.ts
echo b > b.ts
echo notes > notes.doc
printf 'a.ts\tsome show\t21:00\nmissing.ts\tgone\nnotes.doc\tnot a recording\nb.ts\n' > list.txt
mono "$BIN/renbetec.exe" list.txt > out
check "renbetec on a wishlist exits 0" [ $? = 0 ]
check "renbetec processes only the existing .ts" [ "$(grep -o 'Processing .*' out)" = "$(printf 'Processing a.ts\nProcessing b.ts')" ]
check "renbetec converts each listed recording" [ -f a.ac3 -a -f b.ac3 ]
check "renbetec indexes each, then suspends once" [ "$(tools out | grep -E '^(CMIndex|SetSuspendState)')" = "$(printf 'CMIndex a.m2v\nCMIndex b.m2v\nSetSuspendState(0, 0, 0)')" ]

# renbetec: another extension, and a .ts that does not exist
fresh
echo x > X.mp4
mono "$BIN/renbetec.exe" X.mp4 > out
check "renbetec on another extension prints usage and exits 1" [ "$?:$(cat out)" = "1:usage: renbetec.exe *.ts  or wishlist.txt" ]
mono "$BIN/renbetec.exe" X.ts > out
check "renbetec on a missing .ts exits 1" [ "$?:$(cat out)" = "1:X.ts not found" ]

# invertcpf: the stretches between the cuts land beside the input, and a rerun replaces them
fresh
mkdir "my recs"
cut() { printf '<CutElements refVideoFile="0" StartPosition="%s" EndPosition="%s">\n<CurrentFiles refVideoFiles="0" /> <cutAudioFiles refAudioFile="1" /></CutElements>\n' "$1" "$2"; }
{
	printf '\xef\xbb\xbf<?xml version="1.0" standalone="yes"?>\n<StateData xmlns="http://cuttermaran.kickme.to/StateData.xsd">\n'
	printf '<usedVideoFiles FileID="0" FileName="my recs/X.m2v" />\n<usedAudioFiles FileID="1" FileName="my recs/X.ac3" StartDelay="0" />\n'
	cut 100 200
	cut 300 450
	echo '</StateData>'
} > "my recs/X.cpf"
mono "$BIN/invertcpf.exe" "my recs/X.cpf" > out
check "invertcpf exits 0" [ $? = 0 ]
check "invertcpf writes the stretches between the cuts" [ "$(cuts "my recs/X_inv.cpf")" = "$(printf '0-100\n200-300\n450-2147483647')" ]
check "invertcpf names the m2v" grep -q 'FileName="my recs/X.m2v"' "my recs/X_inv.cpf"
check "invertcpf names the ac3" grep -q 'FileName="my recs/X.ac3"' "my recs/X_inv.cpf"
sed -i '/StartPosition="300"/,+1d' "my recs/X.cpf"
mono "$BIN/invertcpf.exe" "my recs/X.cpf" > out
check "invertcpf rerun replaces the old list" [ "$?:$(cuts "my recs/X_inv.cpf"):$(tail -n 1 "my recs/X_inv.cpf")" = "0:$(printf '0-100\n200-2147483647'):</StateData>" ]

# invertcpf: no argument, and a path that does not exist
fresh
mono "$BIN/invertcpf.exe" > out
check "invertcpf without argument exits 1" [ $? = 1 ]
check "invertcpf without argument prints usage" grep -q '^usage: invertcpf.exe' out
mono "$BIN/invertcpf.exe" missing.cpf > out
check "invertcpf on a missing file exits 1 and writes nothing" [ "$?:$(ls)" = "1:out" ]

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
