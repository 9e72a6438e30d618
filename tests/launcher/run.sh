#!/usr/bin/env bash
# The launcher's job on its real build output, run under Mono in a temporary folder: it starts
# 'Briladex Files/ZenvaZa.exe' there, and shows its error box with the right exit code when that
# file is missing or cannot be started. Needs mono, xvfb-run and xdotool.
set -u
out=$(cd "${1:-$(dirname "$0")/../../002_BriladexLauncher/bin/Debug/net48}" && pwd)
# The boxes need an X display; without one the whole test runs again under Xvfb.
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a bash "$0" "$out"

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
passed=0
failed=0

check() {
    if [ "$2" = "$3" ]; then
        passed=$((passed + 1)); echo "ok   $1"
    else
        failed=$((failed + 1)); echo "FAIL $1: expected '$3', got '$2'"
    fi
}

# A fresh copy of the launcher, and the stand-in app when asked for; the stand-in records the
# folder it was started in.
setup() {
    rm -rf "$work/case"
    mkdir -p "$work/case"
    cp "$out"/ZenvaZa.exe* "$work/case/"
    if [ "$1" != none ]; then
        mkdir "$work/case/Briladex Files"
        printf '#!/bin/sh\npwd > "%s/cwd"\n' "$work" > "$work/case/Briladex Files/ZenvaZa.exe"
        [ "$1" = runnable ] && chmod +x "$work/case/Briladex Files/ZenvaZa.exe"
    fi
    rm -f "$work/cwd"
}

# Runs the launcher, waits for a box whose title matches and presses Enter in it; prints the exit
# code. The pattern skips the title's dash, which xdotool's pattern matching does not take. A box
# can be found before it is mapped, when X refuses it the focus, so the press is tried again until
# the launcher has ended.
run_with_box() {
    timeout 60 mono "$work/case/ZenvaZa.exe" &
    local pid=$!
    local box
    for _ in $(seq 150); do
        kill -0 "$pid" 2>/dev/null || break
        box=$(xdotool search --onlyvisible --name "$1" 2>/dev/null | head -n 1)
        [ -n "$box" ] && timeout 5 xdotool windowfocus --sync "$box" key --clearmodifiers Return 2>/dev/null
        sleep 0.2
    done
    wait "$pid"
    echo $?
}

setup runnable
timeout 60 mono "$work/case/ZenvaZa.exe"
check "starts the app" "$?" 0
for _ in $(seq 50); do [ -s "$work/cwd" ] && break; sleep 0.1; done
check "the app runs in 'Briladex Files'" "$(cat "$work/cwd" 2>/dev/null)" "$work/case/Briladex Files"

setup none
check "missing files box, exit 2" "$(run_with_box 'ZenvaZa.*Files Missing')" 2

setup present
check "launch error box, exit 1" "$(run_with_box 'ZenvaZa.*Launch Error')" 1

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
