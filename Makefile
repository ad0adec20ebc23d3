# build: the SAT device stand-in and the solution; test: also starts PostgreSQL and the
# SQL Server stand-in, then runs every test project (Windows Forms under Xvfb, culture pt-BR).
export MONO_IOMAP = all
export LANG = pt_BR.UTF-8

build:
	$(MAKE) -C stubs/SatDevice
	dotnet build Sistema.slnx

test: build
	bash stubs/SqlServer/start.sh
	bash stubs/FiscalApi/start.sh
	xvfb-run -a dotnet test Sistema.slnx --no-build

# the ERP schema and seed (003_BrilaNex/Banco/Ixvinia2003.sql) in a new database Ixvinia2003 on the SQL Server stand-in
db:
	bash stubs/SqlServer/start.sh script=003_BrilaNex/Banco/Ixvinia2003.sql database=Ixvinia2003

# the web ERP schema and seed (003_BrilaNex/Banco/IxviniaWeb.sql) in a new database IxviniaWeb, for web mode (TipoSistema=2)
dbweb:
	bash stubs/SqlServer/start.sh script=003_BrilaNex/Banco/IxviniaWeb.sql database=IxviniaWeb

# BrilaNex on the stand-ins (first time: make db, or make dbweb for web mode)
start: build
	bash stubs/SqlServer/start.sh
	bash stubs/FiscalApi/start.sh
	cd 003_BrilaNex/bin/Debug/net48 && FONTCONFIG_FILE=$$PWD/fonts.conf ./BrilaNex BrilaNex.exe

.PHONY: build test db dbweb start
