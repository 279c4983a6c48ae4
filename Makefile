NUGET ?= $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)
RUNNER = $(NUGET)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
STUBS = stubs/libuser32.so stubs/libshell32.so
# Absolute, since the test runner changes to the tests' folder.
SHELL_STUB = LD_LIBRARY_PATH=$(CURDIR)/stubs

.PHONY: build test run

stubs/lib%.so: stubs/shell.c
	gcc -shared -fPIC -Wall -o $@ $< -lX11

build: $(STUBS)
	dotnet build src/TaskbarEdge.csproj -nologo -v q

# A home of their own keeps the tests' saved settings out of the user's.
test: $(STUBS)
	dotnet build tests/Tests.csproj -nologo -v q
	HOME=$(CURDIR)/tests/bin $(SHELL_STUB) xvfb-run -a -s "-screen 0 1280x1024x24" mono $(RUNNER) tests/bin/Debug/net48/Tests.dll -parallel none

run: build
	$(SHELL_STUB) mono src/bin/Debug/net48/TaskbarEdge.exe
