#!/bin/sh
# Stand-in for Windows Media Player, for WMP Bridge: a process named wmplayer that waits until it is stopped.
# Mono names a process after its executable file, so it runs a copy of sleep named wmplayer.
dir=$(mktemp -d) && cp "$(command -v sleep)" "$dir/wmplayer" && exec "$dir/wmplayer" infinity
