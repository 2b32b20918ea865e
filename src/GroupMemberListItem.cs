using Game.Envir;
using System.Windows.Forms;
using Shared.Models;
using DXLibrary.Controls;
using Shared.Network.Server;
using Shared.Network.Game;
