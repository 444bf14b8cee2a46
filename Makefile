# Builds both programs and the stand-ins from stubs/ with Mono's mcs into bin/; `make test` then runs tests/run.sh.
TOOLS = BonTsDemuxCLI aften logofindES logoskipES CMIndex

all: bin/renbetec.exe bin/invertcpf.exe $(TOOLS:%=bin/%.exe) bin/libPowrprof.so

bin:
	mkdir -p bin

bin/renbetec.exe: src/renbetec/main.cs | bin
	mcs -out:$@ $<

bin/invertcpf.exe: src/invertcpf/Program.cs | bin
	mcs -out:$@ $<

$(TOOLS:%=bin/%.exe): stubs/tools.cs | bin
	mcs -out:$@ $<

bin/libPowrprof.so: stubs/powrprof.c | bin
	gcc -shared -fPIC -o $@ $<

test: all
	bash tests/run.sh

.PHONY: all test
