// Several files name MapFormat and MapCell without importing the namespace they live in.
global using Shared.Formats;
