@rem Stand-in for the MiriTor installer, served by stubs/Servers: the real installer cannot be had.
@echo MiriTor 1.0.1.0 installer stand-in: nothing is installed.
@pause
