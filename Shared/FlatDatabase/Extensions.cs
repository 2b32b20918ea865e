namespace Shared.FlatDatabase.Extensions;
