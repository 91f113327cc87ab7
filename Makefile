# Sol manager: the model library, the GUI, the configuration plug-ins and the tests
MCS = mcs
GTK = $(shell pkg-config --libs gtk-sharp-2.0 glade-sharp-2.0)
NUNIT = $(shell pkg-config --libs nunit | tr ' ' '\n' | grep nunit.framework)

SOL_SRC = $(shell find src/sol -name '*.cs')
APP_SRC = $(shell find src -name '*.cs' -not -path 'src/sol/*' -not -path 'src/Plugins/*')
RESOURCES = $(wildcard src/Resources/*)
CONFIGNET_SRC = $(wildcard src/Plugins/ConfigNET/*.cs)
TEST_SRC = $(wildcard tests/*.cs)

all: bin/sol.dll bin/solmanager.exe $(if $(CONFIGNET_SRC),bin/Plugins/ConfigNET.dll)

bin/sol.dll: $(SOL_SRC)
	mkdir -p bin
	$(MCS) -target:library -out:$@ -r:System.Xml $(SOL_SRC)

# Each file of src/Resources/ is embedded as solManager.Resources.<file name>
bin/solmanager.exe: bin/sol.dll $(APP_SRC) $(RESOURCES)
	$(MCS) -target:winexe -out:$@ -r:bin/sol.dll -r:System.Xml $(GTK) \
		$(foreach r,$(RESOURCES),-resource:$(r),solManager.Resources.$(notdir $(r))) $(APP_SRC)

bin/Plugins/ConfigNET.dll: bin/sol.dll $(CONFIGNET_SRC)
	mkdir -p bin/Plugins
	$(MCS) -target:library -out:$@ -r:bin/sol.dll $(CONFIGNET_SRC)

bin/tests.dll: all $(TEST_SRC)
	$(MCS) -target:library -out:$@ -r:bin/sol.dll -r:bin/solmanager.exe -r:System.Xml $(GTK) $(NUNIT) $(TEST_SRC)

test: bin/tests.dll
	xvfb-run -a nunit-console -noshadow -nologo bin/tests.dll

run: all
	mono bin/solmanager.exe

clean:
	rm -rf bin

.PHONY: all test run clean
