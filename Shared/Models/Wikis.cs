namespace Shared.Models.Wikis;
