# Builds the library, the stand-in for the native GX system and the tests, then runs the tests.
test:
	$(MAKE) -C stubs/gxsd
	dotnet build src/Pr22.csproj
	LD_LIBRARY_PATH=$(CURDIR)/stubs/gxsd dotnet test tests/Pr22.Tests.csproj

.PHONY: test

# Runs the example against the sample devices in stubs/devices.
example:
	$(MAKE) -C stubs/gxsd
	dotnet build examples/Example.csproj
	GXSD_DEVICES=$(CURDIR)/stubs/devices LD_LIBRARY_PATH=$(CURDIR)/stubs/gxsd mono examples/bin/Debug/net48/Example.exe

.PHONY: example
