# Builds Tuner.exe and the stand-ins into bin/, the folder that ./tuner runs from.
OUT = bin

all:
	dotnet build src/Tuner -c Release -o $(OUT)

test: all
	dotnet test tests/Tuner.Tests

.PHONY: all test
