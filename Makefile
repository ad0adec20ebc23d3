# build: the SAT device stand-in and the solution; test: also starts PostgreSQL and the
# SQL Server stand-in, then runs every test project (Windows Forms under Xvfb, culture pt-BR).
export MONO_IOMAP = all
export LANG = pt_BR.UTF-8

build:
	$(MAKE) -C stubs/SatDevice
	dotnet build Sistema.slnx

test: build
	bash stubs/SqlServer/start.sh
	xvfb-run -a dotnet test Sistema.slnx --no-build

.PHONY: build test
