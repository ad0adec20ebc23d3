# build: the SAT device stand-in and the solution; test: also starts PostgreSQL and the
# SQL Server stand-in, then runs every test project (Windows Forms under Xvfb, culture pt-BR).
export MONO_IOMAP = all
export LANG = pt_BR.UTF-8

build:
	$(MAKE) -C stubs/SatDevice
	$(MAKE) -C stubs/IxviNiaSenhas
	$(MAKE) -C stubs/ReportBuilder
	dotnet build Sistema.slnx

test: build
	bash stubs/SqlServer/start.sh
	bash 003_BrilaNex/Banco/firebird.sh
	bash stubs/FiscalApi/start.sh
	bash stubs/NFeService/start.sh
	bash 002_FrameworkMVC/web.sh stop
	cd 002_FrameworkMVC && npm install --no-audit --no-fund
	$(MAKE) webdb
	bash stubs/UpdateServer/start.sh
	bash 002_FrameworkMVC/web.sh
	bash stubs/Cep/start.sh
	bash stubs/Smtp/start.sh
	xvfb-run -a dotnet test Sistema.slnx --no-build

# the ERP schema and seed (003_BrilaNex/Banco/Ixvinia2003.sql) in a new database Ixvinia2003 on the SQL Server stand-in
db:
	bash stubs/SqlServer/start.sh script=003_BrilaNex/Banco/Ixvinia2003.sql database=Ixvinia2003

# the web ERP schema and seed (003_BrilaNex/Banco/IxviniaWeb.sql) in a new database IxviniaWeb, for web mode (TipoSistema=2)
dbweb:
	bash stubs/SqlServer/start.sh script=003_BrilaNex/Banco/IxviniaWeb.sql database=IxviniaWeb

# the Firebird schema and seed (003_BrilaNex/Banco/Ixvinia2003Fb.sql) in a new database file /var/lib/firebird/3.0/data/Ixvinia2003.fdb
fbdb:
	bash 003_BrilaNex/Banco/firebird.sh Ixvinia2003

# BrilaNex on the stand-ins (first time: make db, or make dbweb for web mode)
start: build
	bash stubs/SqlServer/start.sh
	bash 003_BrilaNex/Banco/firebird.sh
	bash stubs/FiscalApi/start.sh
	cd 003_BrilaNex/bin/Debug/net48 && FONTCONFIG_FILE=$$PWD/fonts.conf ./BrilaNex BrilaNex.exe

# the ServiceNFe example (examples/ExemploNFe) against the NFe service stand-in
nfe: build
	bash stubs/NFeService/start.sh
	cd examples/ExemploNFe/bin/Debug/net48 && mono ExemploNFe.exe

# FrameworkMVC site: builds it, installs its front-end libraries (npm), starts PostgreSQL, the SQL Server stand-in and the
# site (fastcgi-mono-server4 behind nginx, ports in 002_FrameworkMVC/web.settings); safe to run again. First time: make webdb
web:
	$(MAKE) -C stubs/IxviNiaSenhas
	$(MAKE) -C stubs/ReportBuilder
	dotnet build 002_FrameworkMVC/FrameworkMVC.csproj
	cd 002_FrameworkMVC && npm install --no-audit --no-fund
	bash stubs/SqlServer/start.sh
	bash stubs/UpdateServer/start.sh
	bash 002_FrameworkMVC/web.sh
	bash stubs/Cep/start.sh
	bash stubs/Smtp/start.sh

# the framework database (002_FrameworkMVC/Banco/FrameworkMVC.sql) in a new database FrameworkMVC on the SQL Server stand-in
webdb:
	bash stubs/SqlServer/start.sh script=002_FrameworkMVC/Banco/FrameworkMVC.sql database=FrameworkMVC

.PHONY: build test db dbweb fbdb start nfe web webdb
