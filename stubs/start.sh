#!/bin/sh
# start.sh: starts MPI with its stand-ins: the serial pair (socat), the bus nodes (galviren-nodes)
# and then `mono MPI.exe` with the pty shim; ends what it started when the program ends. Builds nothing.
#
#   stubs/start.sh [OUTDIR] [MPI.exe arguments...]
#     OUTDIR  the program's output folder (default: src/bin/Debug/net48 of the repository), holding
#             MPI.exe and what `make -C stubs OUT=OUTDIR` built: Galviren_C_Code_DLL2.dll, FTD2XX.DLL,
#             ptyshim.so, galviren-nodes.
#
# Assumes:
# - MPI opens the port by the name "COM<n>" (n = the PC node's parameter "COM port", default 3, or
#   the FTDI stand-in's port when that parameter is 0), and Mono's SerialPort opens that name as a
#   path, relative to the working folder: the program runs in OUTDIR, where the pty link COM<n> is made.
#   GALVIREN_COM=n picks another number (also handed to FTD2XX.DLL as FTD2XX_COM_PORT);
#   GALVIREN_NODES_ARGS holds options for galviren-nodes (-v logs the frames, -p N the PC node number).
# - The work folder GetMPIWorkPath() is <CommonApplicationData>/Galviren/, on Mono /usr/share/Galviren/
#   (once built with the platform's separator); GALVIREN_WORK overrides it. PortName.txt there gets
#   "COM<n>" when it names another port (ClassSerial writes "COM1" when it is missing).
# - socat, mono and, without $DISPLAY, xvfb-run are installed.
set -u

here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../src/bin/Debug/net48}
[ $# -gt 0 ] && shift
out=$(cd "$out" 2>/dev/null && pwd) || { echo "start.sh: no folder $out" >&2; exit 1; }
com=${GALVIREN_COM:-3}
work=${GALVIREN_WORK:-/usr/share/Galviren}

for f in MPI.exe Galviren_C_Code_DLL2.dll FTD2XX.DLL ptyshim.so galviren-nodes; do
	[ -e "$out/$f" ] || { echo "start.sh: $out/$f is missing (build first)" >&2; exit 1; }
done

run=$(mktemp -d "${TMPDIR:-/tmp}/galviren.XXXXXX")
pids=""
cleanup() {
	[ -s "$run/mpi.pid" ] && kill "$(cat "$run/mpi.pid")" 2>/dev/null
	[ -n "${prog:-}" ] && wait "$prog" 2>/dev/null
	for p in $pids; do
		kill "$p" 2>/dev/null
	done
	for p in $pids; do
		wait "$p" 2>/dev/null
	done
	[ -L "$out/COM$com" ] && rm -f "$out/COM$com"
	rm -rf "$run"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

# the serial pair: COM<n> for the program, nodes-tty for the nodes
[ -L "$out/COM$com" ] && rm -f "$out/COM$com"
socat pty,raw,echo=0,link="$out/COM$com" pty,raw,echo=0,link="$run/nodes-tty" 2>"$run/socat.log" &
pids="$!"
i=0
while [ ! -e "$out/COM$com" ] || [ ! -e "$run/nodes-tty" ]; do
	i=$((i + 1))
	[ $i -gt 50 ] && { echo "start.sh: socat made no pair:" >&2; cat "$run/socat.log" >&2; exit 1; }
	sleep 0.1
done

"$out/galviren-nodes" ${GALVIREN_NODES_ARGS:-} "$run/nodes-tty" &
pids="$! $pids"

if mkdir -p "$work" 2>/dev/null; then
	[ "$(head -n 1 "$work/PortName.txt" 2>/dev/null)" = "COM$com" ] || echo "COM$com" > "$work/PortName.txt"
else
	echo "start.sh: cannot write $work/PortName.txt" >&2
fi

# the program, in the background so that a signal to this script reaches the trap and ends it
export FTD2XX_COM_PORT="$com" MPI_PIDFILE="$run/mpi.pid" LD_SHIM="$out/ptyshim.so"
cd "$out" || exit 1
launch='echo $$ > "$MPI_PIDFILE"; exec env LD_PRELOAD="$LD_SHIM" mono MPI.exe "$@"'
if [ -n "${DISPLAY:-}" ]; then
	sh -c "$launch" mpi "$@" &
else
	xvfb-run -a sh -c "$launch" mpi "$@" &
fi
prog=$!
wait "$prog"
status=$?
prog=""
rm -f "$run/mpi.pid"
exit $status
