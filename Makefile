# Builds DRAVEZA, DIBCOM, the tests, the example host and the stand-ins, and runs the tests under
# Mono. See README.md.
SHELL := /bin/bash
NUGET := $(shell dotnet nuget locals global-packages -l 2>/dev/null | sed 's/^[^:]*: *//')
XUNIT := $(NUGET)xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
PRELOAD := $(abspath stubs/ptyioctl/libptyioctl.so)
NATIVE := stubs/ptyioctl/libptyioctl.so stubs/user32/libuser32.so

.PHONY: all build test
all: build

stubs/ptyioctl/libptyioctl.so: stubs/ptyioctl/ptyioctl.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

stubs/user32/libuser32.so: stubs/user32/user32.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lpthread

build: $(NATIVE)
	dotnet build DRAVEZA.slnx -nologo -v q

test: build
	set -o pipefail; LD_PRELOAD=$(PRELOAD) mono $(XUNIT) tests/DRAVEZA.Tests/bin/Debug/net48/DRAVEZA.Tests.dll -noshadow \
	  | tee /dev/stderr | awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) v[$$i] = $$(i + 1) } \
	    END { print "xunit: " v["Total:"] - v["Failed:"] - v["Errors:"] - v["Skipped:"] " passed, " v["Failed:"] + v["Errors:"] " failed, " v["Skipped:"] " skipped" }'

# The firmware stand-in on one end of a pseudo-terminal pair; the example host opens the other.
.PHONY: firmware example
firmware:
	socat pty,raw,echo=0,link=/tmp/draveza-pc pty,raw,echo=0,link=/tmp/draveza-fw & \
	  trap "kill $$!" EXIT; sleep 0.5; mono stubs/Firmware/bin/Debug/net48/Firmware.exe /tmp/draveza-fw

example:
	cd example/DIBCOMHost/bin/Debug/net48 && LD_PRELOAD=$(PRELOAD) mono DIBCOMHost.exe
