@echo off
rem Restarts the client agent's Windows service.
net stop C3ClientSvc
net start C3ClientSvc
