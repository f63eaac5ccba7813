# Builds Tuner.exe and the stand-ins from stubs/ into bin/, the folder that ./tuner runs from.
OUT = bin

all:
	dotnet build src/Tuner -c Release -o $(OUT)
	mcs -target:library -r:$(OUT)/Tuner.exe -out:$(OUT)/iTunes.dll stubs/iTunes/*.cs
	gcc -shared -fPIC -Wall $$(pkg-config --cflags mono-2) -o $(OUT)/libole32.so stubs/ole32.c
	gcc -shared -fPIC -Wall -o $(OUT)/libkernel32.so stubs/kernel32.c

test: all
	dotnet test tests/Tuner.Tests

.PHONY: all test
