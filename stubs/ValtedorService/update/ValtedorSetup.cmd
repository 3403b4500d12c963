@echo off
rem Stand-in installer served by the stand-in update server: it installs nothing.
echo Stand-in installer: nothing to install.
pause
